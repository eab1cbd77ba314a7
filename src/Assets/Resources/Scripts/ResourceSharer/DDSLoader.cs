using System;
using UnityEngine;

namespace QuavoTo
{
	// DirectDraw Surface files: "DDS ", the 124-byte header (pixel format by FourCC or by bit masks),
	// the DX10 extension header when the FourCC is "DX10", then the mip chain of the first surface.
	// Volume textures are refused; of a cube map the first face is taken.
	public static class DDSLoader {
		const int HeaderEnd = 128, Dx10HeaderEnd = 148;
		const uint DDSD_MIPMAPCOUNT = 0x20000, DDSCAPS2_VOLUME = 0x200000;
		const uint DDPF_ALPHAPIXELS = 0x1, DDPF_ALPHA = 0x2, DDPF_FOURCC = 0x4, DDPF_RGB = 0x40, DDPF_LUMINANCE = 0x20000;

		public static bool IsDDSTexture(byte[] data){
			return data != null && data.Length >= 4 && data[0] == 'D' && data[1] == 'D' && data[2] == 'S' && data[3] == ' ';
		}

		// null on bad magic, an unknown pixel format or truncated data.
		public static Texture2D Load(byte[] data){
			if(!IsDDSTexture(data) || data.Length < HeaderEnd || U32(data, 4) != 124)
				return null;
			uint flags = U32(data, 8), height = U32(data, 12), width = U32(data, 16), mipCount = U32(data, 28);
			uint pfFlags = U32(data, 80), fourCC = U32(data, 84), bitCount = U32(data, 88);
			uint rMask = U32(data, 92), gMask = U32(data, 96), bMask = U32(data, 100), aMask = U32(data, 104);
			uint caps2 = U32(data, 112);
			if(width == 0 || width > 65536 || height == 0 || height > 65536 || (caps2 & DDSCAPS2_VOLUME) != 0)
				return null;
			if((pfFlags & DDPF_ALPHAPIXELS) == 0 && (pfFlags & DDPF_ALPHA) == 0)
				aMask = 0;

			int offset = HeaderEnd;
			TextureFormat format = TextureFormat.RGBA32;
			bool byMasks = false;
			if((pfFlags & DDPF_FOURCC) != 0){
				if(fourCC == FourCC("DX10")){
					if(data.Length < Dx10HeaderEnd || U32(data, 132) != 3)   // D3D10_RESOURCE_DIMENSION_TEXTURE2D
						return null;
					offset = Dx10HeaderEnd;
					if(!FromDxgi(U32(data, 128), out format))
						return null;
				}
				else if(fourCC == FourCC("DXT1")) format = TextureFormat.DXT1;
				else if(fourCC == FourCC("DXT5")) format = TextureFormat.DXT5;
				else if(fourCC == FourCC("ETC1") || fourCC == FourCC("ETC ")) format = TextureFormat.ETC_RGB4;
				else if(fourCC == 113) format = TextureFormat.RGBAHalf;    // D3DFMT_A16B16G16R16F
				else if(fourCC == 116) format = TextureFormat.RGBAFloat;   // D3DFMT_A32B32G32R32F
				else return null;
			}
			else if((pfFlags & (DDPF_RGB | DDPF_LUMINANCE | DDPF_ALPHA)) != 0){
				if(!FromMasks(bitCount, rMask, gMask, bMask, aMask, out format)){
					if(bitCount != 8 && bitCount != 16 && bitCount != 24 && bitCount != 32)
						return null;
					byMasks = true;
				}
			}
			else
				return null;

			int w = (int)width, h = (int)height;
			int count = (flags & DDSD_MIPMAPCOUNT) != 0 ? (int)Math.Min(Math.Max(mipCount, 1u), 32u) : 1;
			var levels = new byte[count][];
			long at = offset;
			for(int i=0; i<count; ++i){
				int lw = Math.Max(1, w>>i), lh = Math.Max(1, h>>i);
				long size = byMasks ? (long)lw*lh*(bitCount/8) : TextureBlockDecoder.LevelSize(format, lw, lh);
				if(size < 0 || at + size > data.Length)
					return null;
				levels[i] = new byte[size];
				Buffer.BlockCopy(data, (int)at, levels[i], 0, (int)size);
				at += size;
			}
			if(byMasks)
				return FromMaskedPixels(w, h, (int)bitCount/8, levels[0], rMask, gMask, bMask, aMask, (pfFlags & DDPF_LUMINANCE) != 0);
			return TextureBlockDecoder.Build(format, w, h, levels);
		}

		static uint U32(byte[] data, int at){
			return BitConverter.ToUInt32(data, at);
		}

		static uint FourCC(string s){
			return (uint)(s[0] | s[1]<<8 | s[2]<<16 | s[3]<<24);
		}

		static bool FromDxgi(uint dxgi, out TextureFormat format){
			switch(dxgi){
			case 2: format = TextureFormat.RGBAFloat; return true;          // R32G32B32A32_FLOAT
			case 10: format = TextureFormat.RGBAHalf; return true;          // R16G16B16A16_FLOAT
			case 28: case 29: format = TextureFormat.RGBA32; return true;   // R8G8B8A8_UNORM(_SRGB)
			case 65: format = TextureFormat.Alpha8; return true;            // A8_UNORM
			case 71: case 72: format = TextureFormat.DXT1; return true;     // BC1_UNORM(_SRGB)
			case 77: case 78: format = TextureFormat.DXT5; return true;     // BC3_UNORM(_SRGB)
			case 85: format = TextureFormat.RGB565; return true;            // B5G6R5_UNORM
			case 87: case 91: format = TextureFormat.BGRA32; return true;   // B8G8R8A8_UNORM(_SRGB)
			case 115: format = TextureFormat.ARGB4444; return true;         // B4G4R4A4_UNORM
			default: format = TextureFormat.RGBA32; return false;
			}
		}

		// The layouts Unity has a format for; the others are unpacked by their masks.
		static bool FromMasks(uint bits, uint r, uint g, uint b, uint a, out TextureFormat format){
			format = TextureFormat.RGBA32;
			if(bits == 32 && r == 0xff && g == 0xff00 && b == 0xff0000 && a == 0xff000000) format = TextureFormat.RGBA32;
			else if(bits == 32 && r == 0xff0000 && g == 0xff00 && b == 0xff && a == 0xff000000) format = TextureFormat.BGRA32;
			else if(bits == 32 && r == 0xff00 && g == 0xff0000 && b == 0xff000000 && a == 0xff) format = TextureFormat.ARGB32;
			else if(bits == 24 && r == 0xff && g == 0xff00 && b == 0xff0000) format = TextureFormat.RGB24;
			else if(bits == 16 && r == 0xf800 && g == 0x7e0 && b == 0x1f && a == 0) format = TextureFormat.RGB565;
			else if(bits == 16 && r == 0xf000 && g == 0xf00 && b == 0xf0 && a == 0xf) format = TextureFormat.RGBA4444;
			else if(bits == 16 && r == 0xf00 && g == 0xf0 && b == 0xf && a == 0xf000) format = TextureFormat.ARGB4444;
			else if(bits == 8 && r == 0 && g == 0 && b == 0 && a == 0xff) format = TextureFormat.Alpha8;
			else return false;
			return true;
		}

		static Texture2D FromMaskedPixels(int w, int h, int bpp, byte[] level, uint r, uint g, uint b, uint a, bool luminance){
			var pixels = new Color32[w*h];
			for(int i=0, o=0; i<pixels.Length; ++i, o+=bpp){
				uint v = 0;
				for(int k=0; k<bpp; ++k)
					v |= (uint)level[o+k] << (8*k);
				byte rr = Channel(v, r, 0);
				pixels[i] = luminance
					? new Color32(rr, rr, rr, Channel(v, a, 255))
					: new Color32(rr, Channel(v, g, 0), Channel(v, b, 0), Channel(v, a, 255));
			}
			var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
			tex.SetPixels32(pixels);
			tex.Apply(false, true);
			tex.wrapMode = TextureWrapMode.Clamp;
			return tex;
		}

		static byte Channel(uint v, uint mask, byte none){
			if(mask == 0)
				return none;
			int shift = 0;
			while(((mask >> shift) & 1) == 0)
				++shift;
			uint max = mask >> shift;
			return (byte)((ulong)((v & mask) >> shift) * 255 / max);
		}
	}
}
