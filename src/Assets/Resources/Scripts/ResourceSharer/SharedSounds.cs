/*
 * Reads audio bytes through ResourcesProvider and picks the format from the leading magic: "OggS"
 * is ogg, "RIFF" is wav, "FORM" is aiff, and anything else is treated as mp3.
 * RuntimeAudioClipLoader then decodes the bytes into an AudioClip. Eviction follows the count set
 * by LimitCount.
 */
using System.IO;
using UnityEngine;

namespace QuavoTo
{
public class SharedSounds: SharedResources<AudioClip> {
	protected int m_limitCount;

	protected override bool ResourceLoad(string name, ref AudioClip clip) {
		var data = ResourcesProvider.LoadData(name);
		if(data == null)
			return false;

		RuntimeAudioClipLoader.AudioFormat format = RuntimeAudioClipLoader.AudioFormat.unknown;
		if(CheckMagic(data, "OggS")){
			format = RuntimeAudioClipLoader.AudioFormat.ogg;
		}else if(CheckMagic(data, "RIFF")){
			format = RuntimeAudioClipLoader.AudioFormat.wav;
		}else if(CheckMagic(data, "FORM")){
			format = RuntimeAudioClipLoader.AudioFormat.aiff;
		}else{
			format = RuntimeAudioClipLoader.AudioFormat.mp3;
		}
		
		var m = new MemoryStream(data);
		bool stream = true;
		try{
			clip = RuntimeAudioClipLoader.Manager.Load(
				m,
				format,
				name,
				stream,
				stream,
				true
			);
		}catch(System.ArgumentException){
			return false;
		}
		return clip != null;
	}

	public int  LimitCount {
		get { return m_limitCount; }
		set {
			m_limitCount = value;
			// Lowering the limit evicts at once.
			UnloadLeastUsed();
		}
	}

	protected override bool IsCacheFull() {
		return m_limitCount > 0 && m_lru.Count >= m_limitCount;
	}
}

}
