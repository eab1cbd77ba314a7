/*
 * Parses an 18-byte TGA header into TgaData and checks it against a narrow signature: no colour
 * map, and 8, 24 or 32 bits per pixel. It then unpacks the pixel bytes into one contiguous buffer,
 * whether they are run-length encoded or raw. Load flips the rows when the descriptor asks for it,
 * swaps 24-bit BGR to RGB and uploads the result to a Texture2D. Size and truncation problems give
 * null instead of an exception. Load itself expects at least 18 bytes, and IsTGATexture checks
 * that length before parsing.
 */
using UnityEngine;

internal class TGALoader{
	
	public static bool IsTGATexture(byte[] data){
		// The length guard comes first because the TgaData constructor reads header bytes 0 to 17
		// without checking.
		if(data.Length < TgaData.TgaHeaderSize)
			return false;
		var tgaFile = new TgaData(data);
		return tgaFile.IsValid();
	}

	public static Texture2D Load(byte[] data, int mipmapBias = -1){
		var tgaFile = new TgaData(data);
		if(!tgaFile.IsValid()){
			return null;
		}

		var colorBufRaw = tgaFile.GetColorData();
		if (colorBufRaw == null){
			return null;
		}
		
		if (tgaFile.IsVertFlip())
		{
			// Swaps rows from the outside in. With one 32-bit pixel per row and height 5,
			// lineLength is 4, lastLinePos 16 and halfHeight 8, so rows 0↔4 and 1↔3 swap and the
			// middle row stays.
			int lineLength = tgaFile.imageWidth * tgaFile.bitPerPixel / 8;
			int lastLinePos = lineLength * (tgaFile.imageHeight - 1);
			int halfHeight = lineLength * (tgaFile.imageHeight / 2);
			var buf = new byte[lineLength];
			for (int i = 0; i < halfHeight; i += lineLength)
			{
				System.Array.Copy(colorBufRaw, i, buf, 0, lineLength);
				System.Array.Copy(colorBufRaw, lastLinePos - i, colorBufRaw, i, lineLength);
				System.Array.Copy(buf, 0, colorBufRaw, lastLinePos - i, lineLength);
			}
		}

		// 32-bit TGA pixels are stored blue, green, red, alpha, so they load as BGRA32 without
		// reordering.
		var format = TextureFormat.BGRA32;
		//BGR -> RGB
		if (tgaFile.bitPerPixel == 24)
		{
			format = TextureFormat.RGB24;
			// Swaps bytes 0 and 2 of every 3-byte pixel in place; green stays put.
			for (int i = 0; i < tgaFile.imageWidth * tgaFile.imageHeight * 3; i += 3)
			{
				byte tmp = colorBufRaw[i];
				colorBufRaw[i] = colorBufRaw[i + 2];
				colorBufRaw[i + 2] = tmp;
			}
		}
		else if (tgaFile.bitPerPixel == 8)
		{
			Debug.Log("error: 8bit tga are not supported yet");
			return null;
		}
		
		var tex2d = new Texture2D(tgaFile.imageWidth, tgaFile.imageHeight, format, false);
		tex2d.LoadRawTextureData(colorBufRaw);
		tex2d.wrapMode = TextureWrapMode.Clamp;
		// Mipmaps are neither created nor updated, and the second argument makes the texture
		// non-readable, dropping its CPU-side copy.
		tex2d.Apply(false, true);
		return tex2d;
	}

	/// <summary>
	/// Holds the decoded header fields plus the whole source array, which GetColorData reads pixel
	/// data from.
	/// </summary>
	protected class TgaData{
		public const int TgaHeaderSize = 18;
		public int idFieldLength;
		public int colorMapType;
		public int imageType;
		public int colorMapIndex;
		public int colorMapLength;
		public int colorMapDepth;
		public int imageOriginX;
		public int imageOriginY;
		public int imageWidth;
		public int imageHeight;
		public int bitPerPixel;
		public int descriptor;
		byte[] sourceData;

		public TgaData(byte[] image){
			idFieldLength = image[0];
			colorMapType = image[1];
			imageType = image[2];
			//0,1 (2byte)
			colorMapIndex = image[4] << 8 | image[3];
			// Header words are little-endian: bytes 12 = 0x00 and 13 = 0x02 give width 0x0200 =
			// 512.
			colorMapLength = image[6] << 8 | image[5];
			colorMapDepth = image[7];
			imageOriginX = image[9] << 8 | image[8];
			imageOriginY = image[11] << 8 | image[10];
			imageWidth = image[13] << 8 | image[12];
			imageHeight = image[15] << 8 | image[14];
			bitPerPixel = image[16];
			descriptor = image[17];
			sourceData = image;
		}

		//RLE(Run Length Encoded) byte level
		public bool IsRle(){
			// Image types 9, 10 and 11 are the run-length encoded variants; GetColorData decodes
			// them packet by packet.
			return imageType == 9 || imageType == 10 || imageType == 11;
		}
		
		public bool IsVertFlip(){
			return ((descriptor & 32) != 0);
		}
		
		/*Signature*/
		public bool IsValid(){
			// Any non-zero colour-map field rejects the image, so palette images never get
			// through.
			if (colorMapType != 0 || colorMapIndex != 0 || colorMapLength != 0 || colorMapDepth != 0)
			{
				return false;
			}
			if (imageWidth < 0 || imageWidth > 16777216 || imageHeight < 0 || imageHeight > 16777216)
			{
				return false;
			}
			// 8-bit passes here but Load refuses it after decoding.
			if (bitPerPixel != 8 && bitPerPixel != 24 && bitPerPixel != 32)
			{
				return false;
			}
			return true;
		}
		
		public byte[] GetColorData(){
			int bytePerPixel = bitPerPixel / 8;
			// The size is computed in long so overflow is caught: 65535 × 65535 × 4 ≈ 1.7e10
			// exceeds int.MaxValue and yields null.
			long sizeLong = (long)bytePerPixel * this.imageWidth * this.imageHeight;
			if (sizeLong > int.MaxValue)
				return null;
			int size = (int)sizeLong;
			var data = new byte [size];
			
			if (IsRle()) { //if RLE Compressed
				var color = new byte[bytePerPixel];
				// Pixel data follows the header and the image ID field, whose length is header
				// byte 0.
				int start = TgaHeaderSize+idFieldLength;//18;
				int i = 0;
				while (i < size) {
					if (start >= sourceData.Length)
						return null;
					// The high bit of a packet header chooses run or raw; the low 7 bits hold the
					// count minus one.
					int packetHead = sourceData [start++] & 0xff;
					//RLE chunk.
					if ((packetHead & 0x80) != 0)//if first bit is 1
					{
						if (start + bytePerPixel > sourceData.Length)
							return null;
						for (int j = 0; j < bytePerPixel; j++) {
							color [j] = sourceData [start++]; 
						} 
						// Header 0x83 is a run of (0x03)+1 = 4 copies of one pixel. The inner loop
						// stops at the buffer end, so a run past the image is cut short.
						int colorCount = (packetHead & 0x7f) + 1;
						for(int j=0; j<colorCount && i + bytePerPixel <= size; ++j){
							for(int k=0; k<bytePerPixel; ++k){
								data[i++] = color[k];
							}
						}
					}
					//RAW chunk.
					else
					{
						//size to copy
						int colorCount = (packetHead + 1) * bytePerPixel;
						if (start + colorCount > sourceData.Length)
							return null;
						for(int j=0; j<colorCount; ++j){
							if (i < size)
								data[i++] = sourceData[start];
							start++;
						}
					}
				}
			}else {//if uncompressed RGB or BW
				// The whole pixel block must follow the header and ID field; trailing bytes are
				// ignored.
				if (sourceData.Length - TgaHeaderSize-idFieldLength < size)
					return null;
				System.Array.Copy(sourceData, TgaHeaderSize+idFieldLength,data, 0, size);
			}
			return data;
		}
	}	


}
