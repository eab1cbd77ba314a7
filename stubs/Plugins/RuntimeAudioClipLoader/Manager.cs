// Replaces RuntimeAudioClipLoader's Manager: decodes the whole stream at once into an AudioClip that holds the samples.
using System.IO;
using UnityEngine;

namespace RuntimeAudioClipLoader
{
	public static class Manager
	{
		// Null when the data cannot be read as the given format. doStream and loadInBackground change nothing: decoding is done before returning.
		public static AudioClip Load(Stream dataStream, AudioFormat audioFormat, string unityAudioClipName, bool doStream = false, bool loadInBackground = true, bool diposeDataStreamIfNotNeeded = true)
		{
			var audio = AudioDecoder.Decode(dataStream, audioFormat);
			if (diposeDataStreamIfNotNeeded) dataStream.Dispose();
			if (audio == null) return null;
			var clip = AudioClip.Create(unityAudioClipName, audio.LengthSamples, audio.Channels, audio.Frequency, doStream);
			clip.SetData(audio.Samples, 0);
			return clip;
		}
	}
}
