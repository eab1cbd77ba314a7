using System;
using UnityEngine;

namespace QuavoTo
{
	// KTX 1.1 (Khronos texture) files: the header, the key/value data skipped, then each mip level
	// (imageSize, data, padding to 4). 2D textures only: arrays, cube maps and 3D textures give null.
	public static class KTXLoader {
		static readonly byte[] Identifier = { 0xAB, 0x4B, 0x54, 0x58, 0x20, 0x31, 0x31, 0xBB, 0x0D, 0x0A, 0x1A, 0x0A };
		const int HeaderSize = 64;

		public static bool IsKTXTexture(byte[] data){
			if(data == null || data.Length < Identifier.Length)
				return false;
			for(int i=0; i<Identifier.Length; ++i)
				if(data[i] != Identifier[i])
					return false;
			return true;
		}

		// null on bad magic, an unknown format, a non-2D texture or truncated data.
		public static Texture2D Load(byte[] data){
			if(!IsKTXTexture(data) || data.Length < HeaderSize)
				return null;
			uint endianness = BitConverter.ToUInt32(data, 12);
			bool swap;
			if(endianness == 0x04030201)
				swap = false;
			else if(endianness == 0x01020304)
				swap = true;
			else
				return null;
			Func<int, uint> u32 = at => swap ? Swap(BitConverter.ToUInt32(data, at)) : BitConverter.ToUInt32(data, at);

			uint glType = u32(16), glTypeSize = u32(20), glFormat = u32(24), glInternalFormat = u32(28);
			uint width = u32(36), height = u32(40), depth = u32(44), arrays = u32(48), faces = u32(52), levelCount = u32(56), kvBytes = u32(60);
			if(width == 0 || width > 65536 || height == 0 || height > 65536 || depth > 1 || arrays > 1 || faces != 1)
				return null;

			TextureFormat format;
			if(!ToTextureFormat(glType, glFormat, glInternalFormat, out format))
				return null;

			int w = (int)width, h = (int)height;
			int count = Math.Max(1, (int)Math.Min(levelCount, 32u));
			var levels = new byte[count][];
			long at = HeaderSize + (long)kvBytes;
			int bpp = TextureBlockDecoder.BytesPerPixel(format);
			for(int i=0; i<count; ++i){
				int lw = Math.Max(1, w>>i), lh = Math.Max(1, h>>i);
				int size = TextureBlockDecoder.LevelSize(format, lw, lh);
				if(size < 0 || at + 4 > data.Length)
					return null;
				uint imageSize = u32((int)at);
				at += 4;
				var level = new byte[size];
				long next = at + ((imageSize + 3) & ~3u);
				if(bpp > 0){
					// uncompressed rows are padded to 4 bytes (GL_UNPACK_ALIGNMENT); PVRTexTool pads them too but
					// gives the unpadded size as imageSize, and pads the level by that size after the padded rows
					int row = lw*bpp, pitch = (row + 3) & ~3;
					if(imageSize == (uint)size && pitch != row){
						imageSize = (uint)(pitch*lh);
						next = at + imageSize + 3 - (size + 3) % 4;
					}
					if(imageSize < (long)pitch*(lh-1) + row || at + imageSize > data.Length)
						return null;
					for(int y=0; y<lh; ++y)
						Buffer.BlockCopy(data, (int)at + y*pitch, level, y*row, row);
					if(swap && glTypeSize > 1)
						SwapUnits(level, (int)glTypeSize);
				}
				else{
					if(imageSize < size || at + imageSize > data.Length)
						return null;
					Buffer.BlockCopy(data, (int)at, level, 0, size);
				}
				levels[i] = level;
				at = next;
			}
			return TextureBlockDecoder.Build(format, w, h, levels);
		}

		static bool ToTextureFormat(uint glType, uint glFormat, uint glInternalFormat, out TextureFormat format){
			format = TextureFormat.RGBA32;
			if(glType == 0){
				switch(glInternalFormat){
				case 0x83F0: case 0x83F1: case 0x8C4C: case 0x8C4D: format = TextureFormat.DXT1; return true;   // S3TC DXT1 (RGB, RGBA, sRGB)
				case 0x83F3: case 0x8C4F: format = TextureFormat.DXT5; return true;                             // S3TC DXT5
				case 0x8D64: format = TextureFormat.ETC_RGB4; return true;                                      // ETC1_RGB8_OES
				case 0x9274: case 0x9275: format = TextureFormat.ETC2_RGB; return true;                         // RGB8_ETC2, SRGB8_ETC2
				case 0x9276: case 0x9277: format = TextureFormat.ETC2_RGBA1; return true;                       // RGB8_PUNCHTHROUGH_ALPHA1_ETC2
				case 0x9278: case 0x9279: format = TextureFormat.ETC2_RGBA8; return true;                       // RGBA8_ETC2_EAC
				case 0x8C00: format = TextureFormat.PVRTC_RGB4; return true;
				case 0x8C01: format = TextureFormat.PVRTC_RGB2; return true;
				case 0x8C02: format = TextureFormat.PVRTC_RGBA4; return true;
				case 0x8C03: format = TextureFormat.PVRTC_RGBA2; return true;
				default: return false;
				}
			}
			const uint RGB = 0x1907, RGBA = 0x1908, BGRA = 0x80E1, ALPHA = 0x1906;
			const uint UBYTE = 0x1401, FLOAT = 0x1406, HALF = 0x140B, US565 = 0x8363, US4444 = 0x8033;
			if(glFormat == RGB && glType == UBYTE) format = TextureFormat.RGB24;
			else if(glFormat == RGBA && glType == UBYTE) format = TextureFormat.RGBA32;
			else if(glFormat == BGRA && glType == UBYTE) format = TextureFormat.BGRA32;
			else if(glFormat == RGB && glType == US565) format = TextureFormat.RGB565;
			else if(glFormat == RGBA && glType == US4444) format = TextureFormat.RGBA4444;
			else if(glFormat == RGBA && glType == FLOAT) format = TextureFormat.RGBAFloat;
			else if(glFormat == RGBA && glType == HALF) format = TextureFormat.RGBAHalf;
			else if(glFormat == ALPHA && glType == UBYTE) format = TextureFormat.Alpha8;
			else return false;
			return true;
		}

		static uint Swap(uint v){
			return v>>24 | (v>>8 & 0xff00) | (v<<8 & 0xff0000) | v<<24;
		}

		static void SwapUnits(byte[] data, int unit){
			for(int i=0; i+unit<=data.Length; i+=unit)
				Array.Reverse(data, i, unit);
		}
	}
}
