// Part of the RuntimeAudioClipLoader replacement: decodes WAV and AIFF directly, OGG through NVorbis, MP3 through NLayer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RuntimeAudioClipLoader
{
	internal sealed class DecodedAudio
	{
		public int Channels, Frequency;
		public float[] Samples; // interleaved
		public int LengthSamples => Samples.Length / Channels;
	}

	internal static class AudioDecoder
	{
		// Returns null when the data cannot be read as the given format.
		public static DecodedAudio Decode(Stream stream, AudioFormat format)
		{
			try
			{
				DecodedAudio audio;
				switch (format)
				{
					case AudioFormat.wav: audio = ReadWav(ReadAll(stream)); break;
					case AudioFormat.aiff: audio = ReadAiff(ReadAll(stream)); break;
					case AudioFormat.ogg: audio = ReadOgg(stream); break;
					case AudioFormat.mp3: audio = ReadMp3(stream); break;
					default: return null;
				}
				return audio != null && audio.Channels > 0 && audio.Frequency > 0 && audio.Samples.Length >= audio.Channels ? audio : null;
			}
			catch (Exception e) when (!(e is OutOfMemoryException))
			{
				return null;
			}
		}

		static byte[] ReadAll(Stream stream)
		{
			var m = new MemoryStream();
			stream.CopyTo(m);
			return m.ToArray();
		}

		static string Tag(byte[] d, int at) => Encoding.ASCII.GetString(d, at, 4);

		static DecodedAudio ReadWav(byte[] d)
		{
			if (d.Length < 12 || Tag(d, 0) != "RIFF" || Tag(d, 8) != "WAVE") return null;
			int format = 0, channels = 0, rate = 0, bits = 0;
			for (int at = 12; at + 8 <= d.Length;)
			{
				string id = Tag(d, at);
				int size = BitConverter.ToInt32(d, at + 4), body = at + 8;
				if (size < 0) return null;
				if (id == "fmt ")
				{
					format = BitConverter.ToUInt16(d, body);
					channels = BitConverter.ToUInt16(d, body + 2);
					rate = BitConverter.ToInt32(d, body + 4);
					bits = BitConverter.ToUInt16(d, body + 14);
					if (format == 0xFFFE && size >= 26) format = BitConverter.ToUInt16(d, body + 24); // WAVE_FORMAT_EXTENSIBLE: sub-format
				}
				else if (id == "data")
				{
					if (channels == 0 || (format != 1 && format != 3)) return null;
					int count = Math.Min(size, d.Length - body);
					return new DecodedAudio { Channels = channels, Frequency = rate, Samples = Pcm(d, body, count, bits, format == 3, false) };
				}
				at = body + size + (size & 1);
			}
			return null;
		}

		static DecodedAudio ReadAiff(byte[] d)
		{
			if (d.Length < 12 || Tag(d, 0) != "FORM" || (Tag(d, 8) != "AIFF" && Tag(d, 8) != "AIFC")) return null;
			int channels = 0, bits = 0, frames = 0, rate = 0;
			bool little = false, isFloat = false;
			for (int at = 12; at + 8 <= d.Length;)
			{
				string id = Tag(d, at);
				int size = BigInt32(d, at + 4), body = at + 8;
				if (size < 0) return null;
				if (id == "COMM")
				{
					channels = (short)(d[body] << 8 | d[body + 1]);
					frames = BigInt32(d, body + 2);
					bits = (short)(d[body + 6] << 8 | d[body + 7]);
					rate = (int)Extended80(d, body + 8);
					if (size >= 22)
					{
						string compression = Tag(d, body + 18);
						little = compression == "sowt";
						isFloat = compression == "fl32" || compression == "FL32";
						if (compression != "NONE" && !little && !isFloat) return null;
						if (isFloat) bits = 32;
					}
				}
				else if (id == "SSND")
				{
					if (channels <= 0) return null;
					int start = body + 8 + BigInt32(d, body);
					int count = Math.Min(Math.Min(size - 8, d.Length - start), frames * channels * ((bits + 7) / 8));
					return new DecodedAudio { Channels = channels, Frequency = rate, Samples = Pcm(d, start, count, bits, isFloat, !little) };
				}
				at = body + size + (size & 1);
			}
			return null;
		}

		static int BigInt32(byte[] d, int at) => d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3];

		static double Extended80(byte[] d, int at)
		{
			int exponent = ((d[at] & 0x7F) << 8 | d[at + 1]) - 16383;
			ulong mantissa = 0;
			for (int i = 0; i < 8; i++) mantissa = mantissa << 8 | d[at + 2 + i];
			double value = mantissa * Math.Pow(2, exponent - 63);
			return (d[at] & 0x80) != 0 ? -value : value;
		}

		// PCM (8-bit unsigned in WAV, signed otherwise) or IEEE float samples to floats in [-1, 1].
		static float[] Pcm(byte[] d, int at, int count, int bits, bool isFloat, bool bigEndian)
		{
			int width = (bits + 7) / 8;
			if (width < 1 || width > 8) throw new InvalidDataException("Unsupported sample size " + bits);
			var samples = new float[count / width];
			var b = new byte[8];
			for (int i = 0; i < samples.Length; i++)
			{
				for (int k = 0; k < width; k++) b[k] = d[at + i * width + (bigEndian ? width - 1 - k : k)];
				if (isFloat) samples[i] = width == 8 ? (float)BitConverter.ToDouble(b, 0) : BitConverter.ToSingle(b, 0);
				else if (width == 1) samples[i] = bigEndian ? (sbyte)b[0] / 128f : (b[0] - 128) / 128f;
				else
				{
					long v = 0;
					for (int k = width - 1; k >= 0; k--) v = v << 8 | b[k];
					v = v << (64 - width * 8) >> (64 - width * 8);
					samples[i] = (float)(v / Math.Pow(2, width * 8 - 1));
				}
			}
			return samples;
		}

		static DecodedAudio ReadOgg(Stream stream)
		{
			using (var vorbis = new NVorbis.VorbisReader(stream, false))
				return Collect(vorbis.Channels, vorbis.SampleRate, (buf, n) => vorbis.ReadSamples(buf, 0, n));
		}

		static DecodedAudio ReadMp3(Stream stream)
		{
			using (var mpeg = new NLayer.MpegFile(stream))
				return Collect(mpeg.Channels, mpeg.SampleRate, (buf, n) => mpeg.ReadSamples(buf, 0, n));
		}

		static DecodedAudio Collect(int channels, int rate, Func<float[], int, int> read)
		{
			if (channels <= 0 || rate <= 0) return null;
			var all = new List<float>();
			var buf = new float[4096 * channels];
			int n;
			while ((n = read(buf, buf.Length)) > 0) all.AddRange(new ArraySegment<float>(buf, 0, n));
			return new DecodedAudio { Channels = channels, Frequency = rate, Samples = all.ToArray() };
		}
	}
}
