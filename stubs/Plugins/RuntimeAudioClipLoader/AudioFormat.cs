// Replaces RuntimeAudioClipLoader's AudioFormat enum.
namespace RuntimeAudioClipLoader
{
	public enum AudioFormat { unknown, ogg, wav, aiff, mp3 }
}
