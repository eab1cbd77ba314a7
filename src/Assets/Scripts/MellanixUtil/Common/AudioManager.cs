/*
 * Plays audio clips through named channels sorted into groups. Each group is a child GameObject
 * whose AudioSources are routed to a mixer group of the same name. Init loads the mixer from
 * Resources and creates one AudioGroup per GroupType value. Play finds the group, optionally stops
 * channels with the same name, adds a new AudioSource as a channel and can fade it in with iTween.
 * Group volume is kept in decibels in an exposed mixer parameter named after the group plus "_V".
 * AudioGroup removes a channel from its list as soon as it is stopped and destroys the source
 * after any fade. Its LateUpdate stops channels whose clip has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Video;

namespace QuavoTo
{
    /// <summary>
    /// AudioManager
    /// </summary>
    public class AudioManager : SingletonMonoBehaviour<AudioManager>
    {
        /// <summary>
        /// Resources path of the mixer. The "as" cast gives null if the asset is missing or is not
        /// an AudioMixer.
        /// </summary>
        private const string DEFAULT_MIXER = "Prefabs/AudioMixer/Default";

        public AudioMixer mixer;

        /// <summary>
        /// Filled in Init with one AudioGroup per GroupType; every lookup uses Find on groupType.
        /// </summary>
        public List<AudioGroup> groups = new List<AudioGroup>();

        public void Awake()
        {
            if (this != SingletonMonoBehaviour<AudioManager>.Instance)
            {
                // Only this duplicate component is destroyed; its GameObject stays.
                Destroy(this);
                return;
            }

            Init();
        }

        public void Init()
        {


            //Mixer
            mixer = Resources.Load(DEFAULT_MIXER) as AudioMixer;

            //Groups
            Array.ForEach(System.Enum.GetNames(typeof(AudioGroup.GroupType)), groupName =>
            {
                // Each group object is parented to the manager, so it shares the manager's
                // lifetime. The enum name is parsed back into its value for setType.
                var g = new GameObject();
                g.name = groupName;
                g.transform.parent = transform;
                groups.Add(g.AddComponent<AudioGroup>().setType((AudioGroup.GroupType)Enum.Parse(typeof(AudioGroup.GroupType), groupName)));
            });

        }

        /// <summary>
        /// REPEAT differs from ONCE only in setting loop on the new source. ADD lets several
        /// channels with the same name live in one group.
        /// </summary>
        public enum PlayMode
        {
            ONCE, //Stop all audio in channel and play new audio.
            REPEAT, //Stop all audio in channel and play new audio.
            ADD, //Keep all audio no stoping and play new audio.
        }

        /// <summary>
        /// Example: 1 gives 0 dB and 0.5 gives about -6.02 dB. Zero maps to a floor of -144 dB
        /// instead of the negative infinity that Log10(0) would give.
        /// </summary>
        public static float LinearToDecibel(float linear)
        {
            float dB;

            if (linear != 0)
                dB = 20.0f * Mathf.Log10(linear);
            else
                dB = -144.0f;

            return dB;
        }

        /// <summary>
        /// Inverse of LinearToDecibel: -6.02 dB gives about 0.5. The -144 floor gives about 6.3e-8,
        /// not exactly zero.
        /// </summary>
        public static float DecibelToLinear(float dB)
        {
            return Mathf.Pow(10.0f, dB / 20.0f);
        }

        public static AudioChannel getChannel(AudioGroup.GroupType groupType, string channelName) {
            var group = SingletonMonoBehaviour<AudioManager>.Instance.groups.Find(g => g.groupType == groupType);
            // Returns the first channel with that name that is not yet stopped, or null if the
            // group or channel is not found.
            return (group == null)? null : group.getChannel(channelName);
        }

        //clip: AudioClip
        //channelName: string
        //mode: PlayMode
        public static void Play(AudioClip clip, string channelName, PlayMode mode = PlayMode.ONCE, AudioGroup.GroupType _group = AudioGroup.GroupType.Master, float fadeTime = 0f)
        {
            Debug.Log("AudioManager.Play " + channelName + " " + mode.ToString() + " " + _group.ToString() + " " + fadeTime);
            var group = SingletonMonoBehaviour<AudioManager>.Instance.groups.Find(g => g.groupType == _group);

            if (group == null)
            {
                Debug.LogError("Audio group " + _group.ToString() + " not found");
                return;
            }

            if (clip == null) {
                // A null clip works as a stop for the whole group, every channel and not only
                // channelName. In ADD mode it does nothing.
                if (mode != PlayMode.ADD) {
                    group.Stop();
                }
                return;
            }

            AudioChannel channel = null;

            switch (mode)
            {
                case PlayMode.ONCE:
                    // Existing channels with this name are stopped right away, with no fade,
                    // before the new one is created.
                    Stop(_group, channelName);
                    channel = group.createChannel(channelName, clip);
                    break;

                case PlayMode.ADD:
                    channel = group.createChannel(channelName, clip);
                    break;

                case PlayMode.REPEAT:
                    Stop(_group, channelName);
                    channel = group.createChannel(channelName, clip);
                    channel.source.loop = true;
                    break;
            }

            if (channel != null)
            {
                channel.source.Play();
                // Fades shorter than 0.001 s are treated as none. The fade always ends at volume
                // 1, and its tween name lets AudioGroup.Stop cancel it.
                if (fadeTime > 0.001f)
                {
                    channel.source.volume = 0;
                    iTween.AudioTo(group.gameObject, iTween.Hash(
                      "audiosource", channel.source,
                      "time", fadeTime,
                      "volume", 1,
                      "name", channelName + ".fadeIn"
                    ));
                }
            }
            else
            {
                // Reached only if mode is not one of the three PlayMode values.
                Debug.LogError("Audio channel couldn't be open");
            }
        }

        public static void Stop(AudioGroup.GroupType groupType, float fadeTime = 0f)
        {
            var group = SingletonMonoBehaviour<AudioManager>.Instance.groups.Find(g => g.groupType == groupType);
            if (group != null) { group.Stop(fadeTime); }
        }

        public static void Stop(AudioGroup.GroupType groupType, string channelName, float fadeTime = 0f)
        {
            var group = SingletonMonoBehaviour<AudioManager>.Instance.groups.Find(g => g.groupType == groupType);
            if (group != null) { group.Stop(channelName, fadeTime); 	}
        }

        public static void StopAll(float fadeTime = 0f)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.groups.ForEach(ag => {
                ag.Stop(fadeTime);
            });
        }

        public static void SetVolume(AudioGroup.GroupType group, float volume)
        {
            // Example: BGM at 0.5 sets "BGM_V" to about -6.02 dB in the mixer.
            SingletonMonoBehaviour<AudioManager>.Instance.mixer.SetFloat(group.ToString() + "_V", LinearToDecibel(volume));
        }

        public static void SetVolume(string channelName, AudioGroup.GroupType group, float volume)
        {
            // Per-channel volume is the AudioSource volume, which is separate from the mixer group
            // volume. Only the first live channel with that name is changed.
            var channel = getChannel(group, channelName);
            if (channel != null)
            {
                channel.source.volume = volume;
            }
        }

        public static float GetVolume(AudioGroup.GroupType group)
        {
            float db;
            // Reads the mixer's decibel value back and converts it to linear; the bool result of
            // GetFloat is not checked.
            SingletonMonoBehaviour<AudioManager>.Instance.mixer.GetFloat(group.ToString() + "_V", out db);
            return DecibelToLinear(db);
        }

        public static float GetVolume(string channelName, AudioGroup.GroupType group)
        {
            var channel = getChannel(group, channelName);
            // Returns 0 when the group or a live channel with that name is not found.
            return (channel == null)? 0 : channel.source.volume;
        }

        public static void setVideoAudioSource(VideoPlayer player)
        {
            if (!player.clip) { return; }

            var group = SingletonMonoBehaviour<AudioManager>.Instance.groups.Find(g => g.groupType == AudioGroup.GroupType.MOVIE);
            // The movie channel is named after the clip and has no clip of its own. The player's
            // audio track 0 is routed to it, and it is stopped after the clip length in seconds.
            // LateUpdate never cleans it up early, because its source has no clip.
            var channel = group.createChannel(player.clip.name, null);
            player.SetTargetAudioSource(0, channel.source);
            group.StopDelay(channel, (float) player.clip.length);
        }
    }

    [System.Serializable]
    public class AudioChannel
    {
        public string name;
        public AudioSource source;

        /// <summary>
        /// Set when Stop begins, so a fading channel is already skipped by getChannel and by
        /// name-based stops while it fades out.
        /// </summary>
        public bool destroyed = false;

        public AudioChannel(string _name, AudioSource _source)
        {
            name = _name;
            source = _source;
        }
    }

    [System.Serializable]
    public class AudioGroup : MonoBehaviour
    {
        public GroupType groupType;

        public List<AudioChannel> channels = new List<AudioChannel>();

        public AudioGroup setType(GroupType _groupType)
        {
            groupType = _groupType;
            return this;
        }

        /// <summary>
        /// Each call adds a new AudioSource to the group's object. Its output goes to the first
        /// mixer group whose path matches the group type name; First() throws if none matches.
        /// </summary>
        public AudioChannel createChannel(string name, AudioClip clip)
        {
            var source = gameObject.AddComponent<AudioSource>();

            if (clip)
            {
                source.clip = clip;
            }
            source.outputAudioMixerGroup = SingletonMonoBehaviour<AudioManager>.Instance.mixer.FindMatchingGroups(groupType.ToString()).First();

            var channel = new AudioChannel(name, source);
            channels.Add(channel);
            return channel;
        }

        public AudioChannel getChannel(string channelName) {
            return channels.Find(c => c.name == channelName && !c.destroyed);
        }

        public void Stop(AudioChannel channel, float fadeTime)
        {
            if (channel == null)
            {
                Debug.LogWarning("Stop failed - Channel not found");
                return;
            }
            // Pending fade-in and fade-out tweens for this name are cancelled so they do not
            // change the volume after the stop.
            iTween.StopByName(gameObject, channel.name + ".fadeIn");
            iTween.StopByName(gameObject, channel.name + ".fadeOut");

            if (!channel.destroyed)
            {
                channel.destroyed = true;
                if (fadeTime > 0f)
                {
                    // Volume fades from 1 to 0 whatever its current value. The tween runs on the
                    // manager's object, and the source is stopped and destroyed only when the fade
                    // completes.
                    iTween.ValueTo(SingletonMonoBehaviour<AudioManager>.Instance.gameObject, 1, 0, V =>
                    {
                        channel.source.volume = V;
                    }, fadeTime, () =>
                    {
                        channel.source.Stop();
                        Destroy(channel.source, 0.1f);
                    }, channel.name + ".fadeOut", 0);
                }
                else
                {
                    channel.source.Stop();
                    Destroy(channel.source, 0.1f);
                }
            }

            // The channel leaves the list at once, even while its fade-out is still running.
            channels.Remove(channel);
        }

        public void Stop(float fadeTime = 0f)
        {
            // Iterates over a copy because Stop removes channels from the list.
            channels.ToArray().ForEach(c => Stop(c, fadeTime));
        }

        public void Stop(string channelName, float fadeTime = 0f)
        {
            channels.Where(c => c.name == channelName && !c.destroyed).ToArray().ForEach(c => Stop(c, fadeTime));
        }

        /// <summary>
        /// Started on the AudioManager instance; it waits delay seconds, then stops the channel
        /// with an optional fade-out.
        /// </summary>
        public System.Collections.IEnumerator _stopDelay(AudioChannel channel, float delay, float fadeOut = 0f)
        {
            yield return new WaitForSeconds(delay);
            Stop(channel, fadeOut);
        }


        public void StopDelay(AudioChannel channel, float delay, float fadeOut = 0f)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.StartCoroutine(_stopDelay(channel, delay, fadeOut));
        }

        private void LateUpdate()
        {
            //중간에 파괴된 채널 정리
            channels.Where(c => !c.destroyed).Where(c => !c.source.isPlaying && c.source.clip)
            .ToArray().ForEach(c => Stop(c, 0f));
        }

        /// <summary>
        /// These names are also the GameObject names, the mixer group names and the "_V" parameter
        /// prefixes, so each value needs a matching group and parameter in the mixer asset.
        /// </summary>
        public enum GroupType
        {
            Master,
            BGM,
            SFX,
            VOICE,
            MOVIE
        }
    }


}
