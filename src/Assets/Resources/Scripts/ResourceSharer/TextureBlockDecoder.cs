/*
 * Turns the mip levels that the texture loaders read into a Unity Texture2D. LevelSize gives the
 * byte count of each level, and FullChain tells Build whether the given levels form a complete
 * chain. Build uploads the bytes raw when SystemInfo reports the format as supported. Otherwise
 * Decode expands level 0 through Blocks, which walks the 4x4 blocks and hands each one to a
 * per-format decoder that fills a shared 16-texel scratch array. Lower mip levels of decoded
 * textures are regenerated by Apply, not decoded.
 */
using System;
using UnityEngine;

namespace QuavoTo
{
	// Shared by KTXLoader and DDSLoader: the byte size of a mip level per TextureFormat, block decoders
	// (DXT1, DXT5, ETC1, ETC2 RGB / punch-through / RGBA8 EAC) and the Texture2D building.
	// Rows are taken in file order, as a raw GPU upload would (row 0 of the file is Unity's row 0).
	internal static class TextureBlockDecoder {

		// Bytes of one mip level of w x h in the given format; -1 for a format not known here.
		public static int LevelSize(TextureFormat format, int w, int h){
			// Block formats round up to whole 4x4 blocks: a 5x3 DXT1 level is 2x1 blocks, so 16
			// bytes. The long arithmetic lets the int.MaxValue check below catch a huge size
			// before it wraps.
			long bw = (w+3)/4, bh = (h+3)/4, size;
			switch(format){
			case TextureFormat.DXT1: case TextureFormat.ETC_RGB4: case TextureFormat.ETC2_RGB: case TextureFormat.ETC2_RGBA1:
				size = bw*bh*8; break;
			case TextureFormat.DXT5: case TextureFormat.ETC2_RGBA8:
				size = bw*bh*16; break;
			case TextureFormat.PVRTC_RGB4: case TextureFormat.PVRTC_RGBA4:
				// PVRTC 4bpp pads each side to at least 8, so a 4x4 level still takes 8*8/2 = 32
				// bytes.
				size = (long)Math.Max(w,8)*Math.Max(h,8)/2; break;
			case TextureFormat.PVRTC_RGB2: case TextureFormat.PVRTC_RGBA2:
				// PVRTC 2bpp pads the width to 16 and the height to 8, so a 4x4 level takes 16*8/4
				// = 32 bytes.
				size = (long)Math.Max(w,16)*Math.Max(h,8)/4; break;
			default:
				// Uncompressed formats are sized by texel; any format that BytesPerPixel does not
				// list gives 0 and so -1.
				int bpp = BytesPerPixel(format);
				if(bpp == 0)
					return -1;
				size = (long)w*h*bpp; break;
			}
			// A size that does not fit an int is also reported as -1, so callers handle it like an
			// unknown format.
			return size > int.MaxValue ? -1 : (int)size;
		}

		/// <summary>
		/// Texel size for the uncompressed formats that LevelSize accepts; 0 marks every other
		/// format, including the block formats.
		/// </summary>
		public static int BytesPerPixel(TextureFormat format){
			switch(format){
			case TextureFormat.Alpha8: return 1;
			case TextureFormat.RGB565: case TextureFormat.RGBA4444: case TextureFormat.ARGB4444: return 2;
			case TextureFormat.RGB24: return 3;
			case TextureFormat.RGBA32: case TextureFormat.ARGB32: case TextureFormat.BGRA32: return 4;
			case TextureFormat.RGBAHalf: return 8;
			case TextureFormat.RGBAFloat: return 16;
			default: return 0;
			}
		}

		// Number of levels in a full chain down to 1x1.
		public static int FullChain(int w, int h){
			// Counts the halvings of the larger side: 256x64 runs 256, 128, ..., 1, which gives 9
			// levels. A larger side of 0 or 1 gives 1.
			int n = 1;
			for(int s = Math.Max(w,h); s > 1; s >>= 1)
				++n;
			return n;
		}

		// levels: the mip levels as in the file (level 0 first), each LevelSize bytes.
		// A format the device takes is loaded raw; else DXT/ETC are decoded to RGBA32 (RGB24 when opaque);
		// PVRTC stays raw in its format (no pixels).
		public static Texture2D Build(TextureFormat format, int w, int h, byte[][] levels){
			if(w <= 0 || h <= 0 || levels == null || levels.Length == 0)
				return null;
			// Mipmaps are used only when the file supplies exactly the full chain; otherwise only
			// level 0 is kept, and the raw branch copies just that level.
			bool mips = levels.Length > 1 && levels.Length == FullChain(w,h);
			Texture2D tex;
			// Decoding happens only when the device lacks the format. Decode returns null for
			// PVRTC, for uncompressed formats and for a level that is too short, and all of these
			// take the raw branch.
			Color32[] pixels = SystemInfo.SupportsTextureFormat(format) ? null : Decode(format, w, h, levels[0]);
			if(pixels != null){
				// Only the ETC RGB formats get RGB24; DXT1 stays RGBA32 because its 3-color mode
				// can produce transparent black.
				bool opaque = format == TextureFormat.ETC_RGB4 || format == TextureFormat.ETC2_RGB;
				tex = new Texture2D(w, h, opaque ? TextureFormat.RGB24 : TextureFormat.RGBA32, mips);
				tex.SetPixels32(pixels);
				// With mips, Apply builds the lower levels from the decoded level 0; the true
				// argument drops the CPU-side copy, so the texture is no longer readable.
				tex.Apply(mips, true);
			}
			else{
				// LoadRawTextureData takes all levels back to back, so they are concatenated in
				// file order with level 0 first.
				int count = mips ? levels.Length : 1, total = 0, at = 0;
				for(int i=0; i<count; ++i)
					total += levels[i].Length;
				var raw = new byte[total];
				for(int i=0; i<count; ++i){
					Buffer.BlockCopy(levels[i], 0, raw, at, levels[i].Length);
					at += levels[i].Length;
				}
				tex = new Texture2D(w, h, format, mips);
				tex.LoadRawTextureData(raw);
				// The raw data already holds every level, so mipmaps are not recomputed.
				tex.Apply(false, true);
			}
			tex.wrapMode = TextureWrapMode.Clamp;
			return tex;
		}

		// Pixels (row-major, row 0 first) of one level, or null for a format not decoded here.
		public static Color32[] Decode(TextureFormat format, int w, int h, byte[] data){
			switch(format){
			case TextureFormat.DXT1: return Blocks(w, h, data, 8, DecodeDXT1);
			case TextureFormat.DXT5: return Blocks(w, h, data, 16, DecodeDXT5);
			case TextureFormat.ETC_RGB4:
			case TextureFormat.ETC2_RGB: return Blocks(w, h, data, 8, (d, o, p) => DecodeETC2(d, o, p, false));
			case TextureFormat.ETC2_RGBA1: return Blocks(w, h, data, 8, (d, o, p) => DecodeETC2(d, o, p, true));
			case TextureFormat.ETC2_RGBA8: return Blocks(w, h, data, 16, DecodeETC2EAC);
			default: return null;
			}
		}

		/// <summary>
		/// Fills the 16-texel block from the bytes of one block starting at offset.
		/// </summary>
		delegate void BlockDecoder(byte[] data, int offset, Color32[] block);

		// block[] is 16 texels, row-major (block[y*4+x]).
		static Color32[] Blocks(int w, int h, byte[] data, int blockSize, BlockDecoder decode){
			int bw = (w+3)/4, bh = (h+3)/4;
			// A level shorter than its block count gives null, and Build then treats it like a
			// format it cannot decode.
			if(data.Length < bw*bh*blockSize)
				return null;
			var pixels = new Color32[w*h];
			// One scratch block is reused for every block, since each decoder writes all 16
			// entries.
			var block = new Color32[16];
			int offset = 0;
			for(int by=0; by<bh; ++by){
				for(int bx=0; bx<bw; ++bx, offset += blockSize){
					decode(data, offset, block);
					// Edge blocks are clipped when a side is not a multiple of 4: for w=6, the
					// second block column copies only x=0..1.
					for(int y=0; y<4 && by*4+y<h; ++y)
						for(int x=0; x<4 && bx*4+x<w; ++x)
							pixels[(by*4+y)*w + bx*4+x] = block[y*4+x];
				}
			}
			return pixels;
		}

		#region DXT
		static Color32 From565(int c){
			// Widens 5- and 6-bit channels to 8 bits by repeating their top bits, so 31 maps to
			// 255 and 0 maps to 0.
			int r = c>>11 & 31, g = c>>5 & 63, b = c & 31;
			return new Color32((byte)(r<<3 | r>>2), (byte)(g<<2 | g>>4), (byte)(b<<3 | b>>2), 255);
		}

		/// <summary>
		/// Weighted integer average; alpha is always 255, so the transparent entry is built
		/// separately.
		/// </summary>
		static Color32 Mix(Color32 a, Color32 b, int wa, int wb, int div){
			return new Color32((byte)((a.r*wa + b.r*wb)/div), (byte)((a.g*wa + b.g*wb)/div), (byte)((a.b*wa + b.b*wb)/div), 255);
		}

		// The 8-byte color part of DXT1/DXT5; 3-color mode (with transparent black) only for DXT1 when c0 <= c1.
		static void DecodeColorBlock(byte[] d, int o, Color32[] block, bool dxt1){
			// The endpoints are little-endian 565 values, compared as plain integers to choose the
			// mode.
			int c0 = d[o] | d[o+1]<<8, c1 = d[o+2] | d[o+3]<<8;
			var p = new Color32[4];
			p[0] = From565(c0);
			p[1] = From565(c1);
			// DXT5 color always uses the 4-color interpolation, whatever the endpoint order.
			if(c0 > c1 || !dxt1){
				p[2] = Mix(p[0], p[1], 2, 1, 3);
				p[3] = Mix(p[0], p[1], 1, 2, 3);
			}
			else{
				p[2] = Mix(p[0], p[1], 1, 1, 2);
				p[3] = new Color32(0, 0, 0, 0);
			}
			// Two bits per texel, with texel 0 in the lowest bits, in row-major order matching
			// block[].
			uint bits = (uint)(d[o+4] | d[o+5]<<8 | d[o+6]<<16 | d[o+7]<<24);
			for(int i=0; i<16; ++i)
				block[i] = p[bits>>(2*i) & 3];
		}

		static void DecodeDXT1(byte[] d, int o, Color32[] block){
			DecodeColorBlock(d, o, block, true);
		}

		static void DecodeDXT5(byte[] d, int o, Color32[] block){
			// If a0 > a1 there are 6 interpolated alphas; otherwise there are 4, plus fixed 0 and
			// 255. For example, a0=255 and a1=0 give a[2] = 6*255/7 = 218.
			int a0 = d[o], a1 = d[o+1];
			var a = new int[8];
			a[0] = a0;
			a[1] = a1;
			if(a0 > a1){
				for(int i=1; i<7; ++i)
					a[i+1] = ((7-i)*a0 + i*a1)/7;
			}
			else{
				for(int i=1; i<5; ++i)
					a[i+1] = ((5-i)*a0 + i*a1)/5;
				a[6] = 0;
				a[7] = 255;
			}
			ulong bits = 0;
			// The 48-bit index field is little-endian, 3 bits per texel starting at bit 0.
			for(int i=0; i<6; ++i)
				bits |= (ulong)d[o+2+i] << (8*i);
			// Color is decoded first because it writes alpha 255, which the loop below then
			// replaces.
			DecodeColorBlock(d, o+8, block, false);
			for(int i=0; i<16; ++i)
				block[i].a = (byte)a[(int)(bits>>(3*i) & 7)];
		}
		#endregion

		#region ETC
		static readonly int[,] EtcModifiers = {
			{2,8,-2,-8}, {5,17,-5,-17}, {9,29,-9,-29}, {13,42,-13,-42},
			{18,60,-18,-60}, {24,80,-24,-80}, {33,106,-33,-106}, {47,183,-47,-183},
		};
		static readonly int[] EtcDistances = { 3, 6, 11, 16, 23, 32, 41, 64 };
		static readonly int[,] EacModifiers = {
			{-3,-6,-9,-15,2,5,8,14}, {-3,-7,-10,-13,2,6,9,12}, {-2,-5,-8,-13,1,4,7,12}, {-2,-4,-6,-13,1,3,5,12},
			{-3,-6,-8,-12,2,5,7,11}, {-3,-7,-9,-11,2,6,8,10}, {-4,-7,-8,-11,3,6,7,10}, {-3,-5,-8,-11,2,4,7,10},
			{-2,-6,-8,-10,1,5,7,9}, {-2,-5,-8,-10,1,4,7,9}, {-2,-4,-8,-10,1,3,7,9}, {-2,-5,-7,-10,1,4,6,9},
			{-3,-4,-7,-10,2,3,6,9}, {-1,-2,-3,-10,0,1,2,9}, {-4,-6,-8,-9,3,5,7,8}, {-3,-5,-7,-9,2,4,6,8},
		};

		/// <summary>
		/// Saturates to 0..255, since modifier sums can leave that range.
		/// </summary>
		static byte Clamp(int v){
			return (byte)(v < 0 ? 0 : v > 255 ? 255 : v);
		}

		/// <summary>
		/// Ext4 to Ext7 widen n-bit values to 8 bits by bit replication.
		/// </summary>
		static int Ext4(int v){ return v<<4 | v; }
		static int Ext5(int v){ return v<<3 | v>>2; }
		static int Ext6(int v){ return v<<2 | v>>4; }
		static int Ext7(int v){ return v<<1 | v>>6; }

		static Color32 Rgb(int r, int g, int b){
			return new Color32(Clamp(r), Clamp(g), Clamp(b), 255);
		}

		// An ETC1 / ETC2 RGB block (big-endian 64 bits); punchThrough: ETC2 RGB8A1, where bit 33 is "opaque".
		static void DecodeETC2(byte[] d, int o, Color32[] block, bool punchThrough){
			// The block is read big-endian: the first byte lands in bits 63..56, and the texel
			// indices sit in the low 32 bits.
			ulong b = 0;
			for(int i=0; i<8; ++i)
				b = b<<8 | d[o+i];
			// In punch-through blocks, bit 33 means opaque rather than differential, and the
			// individual mode is never used.
			bool diff = (b>>33 & 1) != 0;
			bool opaque = !punchThrough || diff;
			uint idx = (uint)b;

			if(!punchThrough && !diff){
				// individual mode
				var c1 = Rgb(Ext4((int)(b>>60 & 15)), Ext4((int)(b>>52 & 15)), Ext4((int)(b>>44 & 15)));
				var c2 = Rgb(Ext4((int)(b>>56 & 15)), Ext4((int)(b>>48 & 15)), Ext4((int)(b>>40 & 15)));
				SubBlocks(b, c1, c2, block, true);
				return;
			}

			int r = (int)(b>>59 & 31), g = (int)(b>>51 & 31), bl = (int)(b>>43 & 31);
			// The deltas are 3-bit two's complement: a raw 7 gives (7^4)-4 = -1, and a raw 3 gives
			// 3.
			int dr = ((int)(b>>56 & 7) ^ 4) - 4, dg = ((int)(b>>48 & 7) ^ 4) - 4, db = ((int)(b>>40 & 7) ^ 4) - 4;
			// An out-of-range base plus delta selects another mode: red picks T, otherwise green
			// picks H, otherwise blue picks planar.
			if(r+dr < 0 || r+dr > 31){
				// T mode
				var c1 = Rgb(Ext4((int)((b>>59 & 3)<<2 | b>>56 & 3)), Ext4((int)(b>>52 & 15)), Ext4((int)(b>>48 & 15)));
				var c2 = Rgb(Ext4((int)(b>>44 & 15)), Ext4((int)(b>>40 & 15)), Ext4((int)(b>>36 & 15)));
				int dist = EtcDistances[(int)((b>>34 & 3)<<1 | b>>32 & 1)];
				Paint(idx, block, opaque, c1, Add(c2, dist), c2, Add(c2, -dist));
			}
			else if(g+dg < 0 || g+dg > 31){
				// H mode
				int r1 = (int)(b>>59 & 15), g1 = (int)((b>>56 & 7)<<1 | b>>52 & 1), b1 = (int)((b>>51 & 1)<<3 | b>>47 & 7);
				int r2 = (int)(b>>43 & 15), g2 = (int)(b>>39 & 15), b2 = (int)(b>>35 & 15);
				// The lowest bit of the distance index is not stored; it comes from which packed
				// base color is larger.
				int di = (int)((b>>34 & 1)<<2 | (b>>32 & 1)<<1) | ((r1<<8 | g1<<4 | b1) >= (r2<<8 | g2<<4 | b2) ? 1 : 0);
				int dist = EtcDistances[di];
				var c1 = Rgb(Ext4(r1), Ext4(g1), Ext4(b1));
				var c2 = Rgb(Ext4(r2), Ext4(g2), Ext4(b2));
				Paint(idx, block, opaque, Add(c1, dist), Add(c1, -dist), Add(c2, dist), Add(c2, -dist));
			}
			else if(bl+db < 0 || bl+db > 31){
				// planar mode (always opaque)
				int ro = Ext6((int)(b>>57 & 63)), go = Ext7((int)((b>>56 & 1)<<6 | b>>49 & 63));
				int bo = Ext6((int)((b>>48 & 1)<<5 | (b>>43 & 3)<<3 | b>>39 & 7));
				int rh = Ext6((int)((b>>34 & 31)<<1 | b>>32 & 1)), gh = Ext7((int)(b>>25 & 127)), bh = Ext6((int)(b>>19 & 63));
				int rv = Ext6((int)(b>>13 & 63)), gv = Ext7((int)(b>>6 & 127)), bv = Ext6((int)(b & 63));
				// Each channel blends the origin, horizontal and vertical colors with rounding; at
				// x=y=0 the formula gives the origin.
				for(int y=0; y<4; ++y)
					for(int x=0; x<4; ++x)
						block[y*4+x] = Rgb((x*(rh-ro) + y*(rv-ro) + 4*ro + 2)>>2, (x*(gh-go) + y*(gv-go) + 4*go + 2)>>2, (x*(bh-bo) + y*(bv-bo) + 4*bo + 2)>>2);
			}
			else{
				// differential mode
				var c1 = Rgb(Ext5(r), Ext5(g), Ext5(bl));
				var c2 = Rgb(Ext5(r+dr), Ext5(g+dg), Ext5(bl+db));
				SubBlocks(b, c1, c2, block, opaque);
			}
		}

		static Color32 Add(Color32 c, int v){
			return Rgb(c.r+v, c.g+v, c.b+v);
		}

		static int PixelIndex(uint idx, int x, int y){
			// Index bits are column-major (x*4+y): the low bit comes from bits 0..15 and the high
			// bit from bits 16..31.
			int i = x*4 + y;
			return (int)((idx>>(i+16) & 1)<<1 | idx>>i & 1);
		}

		// T and H modes: four paint colors; without "opaque", index 2 is transparent black.
		static void Paint(uint idx, Color32[] block, bool opaque, Color32 p0, Color32 p1, Color32 p2, Color32 p3){
			var p = new[] { p0, p1, p2, p3 };
			for(int y=0; y<4; ++y)
				for(int x=0; x<4; ++x){
					int k = PixelIndex(idx, x, y);
					block[y*4+x] = !opaque && k == 2 ? new Color32(0, 0, 0, 0) : p[k];
				}
		}

		// Individual and differential modes: two sub-blocks (2x4 side by side, or 4x2 stacked when flipped).
		static void SubBlocks(ulong b, Color32 c1, Color32 c2, Color32[] block, bool opaque){
			bool flip = (b>>32 & 1) != 0;
			// Each sub-block picks its own modifier row with a 3-bit codeword.
			int t1 = (int)(b>>37 & 7), t2 = (int)(b>>34 & 7);
			uint idx = (uint)b;
			for(int y=0; y<4; ++y)
				for(int x=0; x<4; ++x){
					// With the flip bit set, the halves are top and bottom; without it, left and
					// right.
					bool second = flip ? y >= 2 : x >= 2;
					int k = PixelIndex(idx, x, y);
					if(!opaque && k == 2){
						block[y*4+x] = new Color32(0, 0, 0, 0);
						continue;
					}
					// In non-opaque punch-through blocks, index 0 gets no modifier and shows the
					// base color.
					int m = !opaque && k == 0 ? 0 : EtcModifiers[second ? t2 : t1, k];
					block[y*4+x] = Add(second ? c2 : c1, m);
				}
		}

		static void DecodeETC2EAC(byte[] d, int o, Color32[] block){
			// The RGB half follows the 8 alpha bytes and is decoded first, so the loop below
			// overwrites its alpha of 255.
			DecodeETC2(d, o+8, block, false);
			int baseA = d[o], mult = d[o+1]>>4, table = d[o+1] & 15;
			ulong bits = 0;
			for(int i=2; i<8; ++i)
				bits = bits<<8 | d[o+i];
			for(int y=0; y<4; ++y)
				for(int x=0; x<4; ++x){
					// Alpha indices are 48 big-endian bits, column-major from the top: texel (0,0)
					// uses bits 47..45.
					int k = (int)(bits>>(45 - 3*(x*4+y)) & 7);
					// A multiplier of 0 gives every texel the base alpha.
					block[y*4+x].a = Clamp(baseA + EacModifiers[table, k]*mult);
				}
		}
		#endregion
	}
}
