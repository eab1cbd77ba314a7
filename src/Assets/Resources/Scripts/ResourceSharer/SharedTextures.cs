/*
 * Decodes texture bytes by trying KTX, DDS, BMP (leading "BM"), then TGA, and falls back to
 * Unity's LoadImage for anything else. Each texture is named after its resource. The cache is full
 * when the count reaches LimitCount or when the estimated memory of the cached textures reaches
 * MemLimitCount. Either limit at zero or below is off.
 */
using MsgPack.Serialization;
using UnityEngine;

namespace QuavoTo
{
public class SharedTextures: SharedResources<Texture2D> {
	protected int m_limitCount;
	protected int m_memLimitCount;

	protected override bool ResourceLoad(string name, ref Texture2D tex) {
		var data = ResourcesProvider.LoadData(name);
		if(data == null)
			return false;

		if(KTXLoader.IsKTXTexture(data)){
			tex = KTXLoader.Load(data);
		}
		else if(DDSLoader.IsDDSTexture(data)){
			tex = DDSLoader.Load(data);
		}
		else if(data.Length>2 && data[0]=='B' && data[1]=='M'){
			var loader = new B83.Image.BMP.BMPLoader();
			loader.ForceAlphaReadWhenPossible = true;
			var image = loader.LoadBMP(data);
			if(image!=null)
				tex = image.ToTexture2D();
		}
		else if(TGALoader.IsTGATexture(data)){
			tex = TGALoader.Load(data);
		}
		else {
			// The 2×2 size is replaced by LoadImage, and its second argument makes the texture
			// non-readable.
			tex = new Texture2D(2,2, TextureFormat.ARGB32, false);
			if(!tex.LoadImage(data, true))
				tex = null;
		}
		if(tex == null)
			return false;

		tex.name = name;
		return true;
	}

	public int LimitCount {
		get { return m_limitCount; }
		set {
			m_limitCount = value;
			UnloadLeastUsed();
		}
	}

	public int MemLimitCount {
		get { return m_memLimitCount; }
		set {
			m_memLimitCount = value;
			UnloadLeastUsed();
		}
	}

	protected override bool IsCacheFull() {
		if(m_limitCount>0 && m_lru.Count >= m_limitCount)
			return true;
		// Memory is summed over every cached texture on each check, so each pass of the eviction
		// loop recomputes it.
		if(m_memLimitCount>0 && GetMemSize() >= m_memLimitCount)
			return true;
		return false;
	}

	private int GetMemSize(){
		int size = 0;
		foreach(var t in m_resources.Values){
			size += GetMemSize(t);
		}
		return size;
	}

	public static int GetMemSize(Texture2D tex){
		int size = GetMip0Size(tex);
		if(tex.mipmapCount > 1){
			// The mip chain is estimated by multiplying by √2: 1,048,576 bytes becomes 1,482,910.
			size = (int)((float)size * Mathf.Sqrt(2.0f));
		}
		return size;
	}

	private static int GetMip0Size(Texture2D tex){
		// Formats the GPU cannot sample are estimated at 3 bytes per pixel for the listed cases
		// and 4 otherwise.
		if(!SystemInfo.SupportsTextureFormat(tex.format)){
			switch(tex.format){
			case TextureFormat.RGB565:
			case TextureFormat.DXT1:
			case TextureFormat.PVRTC_RGB4:
			case TextureFormat.ETC_RGB4:
			case TextureFormat.RGB24:
			case TextureFormat.ETC2_RGB:
				return (tex.width*tex.height) * 3;
			default:
				return (tex.width*tex.height) * 4;
			}
		}else{
			switch(tex.format){
			case TextureFormat.RGB24:
				// Rows are padded to 4 bytes: width 5 gives (15+3)/4×4 = 16 bytes per row.
				return (tex.width*3+3)/4 * tex.height * 4;
			case TextureFormat.RGBA32:
				return (tex.width*tex.height) * 4;
			case TextureFormat.RGB565:
			case TextureFormat.RGBA4444:
				return (tex.width*tex.height) * 2;
			case TextureFormat.DXT1:
				// 4×4 blocks of 8 bytes each: 256×256 gives 64 × 64 × 8 = 32768.
				return (Mathf.Max(tex.width,4)/4) * Mathf.Max(tex.height,4)/4 * 8;
			case TextureFormat.DXT5:
				return (Mathf.Max(tex.width,4)/4) * Mathf.Max(tex.height,4)/4 * 16;
			case TextureFormat.ETC_RGB4:
			case TextureFormat.ETC2_RGB:
				return ((tex.width+3)>>2) * ((tex.height+3)>>2) * 8;
			case TextureFormat.ETC2_RGBA1:
			case TextureFormat.ETC2_RGBA8:
				return ((tex.width+3)>>2) * ((tex.height+3)>>2) * 16;
			case TextureFormat.PVRTC_RGB4:
			case TextureFormat.PVRTC_RGBA4:
				// 4 bits per pixel with an 8×8 minimum: 8×8 gives (256+7)/8 = 32 bytes.
				return ((Mathf.Max(tex.width,8)*Mathf.Max(tex.height,8)*4 + 7)) / 8;
			default:
				return (tex.width*tex.height) * 4;
			}
		}
	}
}

}
