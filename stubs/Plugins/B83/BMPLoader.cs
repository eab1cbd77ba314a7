// Replaces B83.Image.BMP (BMPLoader, BMPImage): decodes BMP files through StbImageSharp.
using System;
using StbImageSharp;
using UnityEngine;

namespace B83.Image.BMP
{
	public class BMPImage
	{
		public int width, height;
		public byte[] rgba; // rows top first, 4 bytes a pixel

		public Texture2D ToTexture2D()
		{
			var tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
			var bottomFirst = new byte[rgba.Length];
			int row = width * 4;
			for (int y = 0; y < height; y++) Buffer.BlockCopy(rgba, (height - 1 - y) * row, bottomFirst, y * row, row);
			tex.LoadRawTextureData(bottomFirst);
			tex.Apply();
			return tex;
		}
	}

	public class BMPLoader
	{
		// When false, a 32-bit uncompressed BMP's fourth byte is ignored and the image is opaque.
		public bool ForceAlphaReadWhenPossible = false;

		// Null when the data is not a readable BMP.
		public BMPImage LoadBMP(byte[] bmpData)
		{
			if (bmpData == null || bmpData.Length < 30 || bmpData[0] != 'B' || bmpData[1] != 'M') return null;
			ImageResult img;
			try { img = ImageResult.FromMemory(bmpData, ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return null; }
			if (img?.Data == null || img.Width <= 0 || img.Height <= 0) return null;
			int bitCount = BitConverter.ToUInt16(bmpData, 28), compression = bmpData.Length >= 34 ? BitConverter.ToInt32(bmpData, 30) : 0;
			if (!ForceAlphaReadWhenPossible && bitCount == 32 && compression == 0)
				for (int i = 3; i < img.Data.Length; i += 4) img.Data[i] = 255;
			return new BMPImage { width = img.Width, height = img.Height, rgba = img.Data };
		}
	}
}
