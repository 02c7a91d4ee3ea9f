// Stand-in for the Unity engine: audio that writes what plays to the log; clips are blank placeholders.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public AudioMixerGroup outputAudioMixerGroup;
        bool playing;
        float end;

        /// <summary>
        /// A clip counts as playing for its length in game time whatever the pitch, whereas in
        /// Unity the pitch changes how long it plays.
        /// </summary>
        public bool isPlaying { get { return playing && (loop || Time.time < end); } }

        public void Play()
        {
            playing = true;
            end = Time.time + (clip ? clip.length : 0f);
            Log("plays " + (clip ? clip.name : "nothing") + (loop ? " (loop)" : ""));
        }

        public void Stop()
        {
            if (isPlaying) Log("stops " + (clip ? clip.name : "nothing"));
            playing = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { Log("plays once " + (clip ? clip.name : "nothing")); }

        void Log(string what) { Debug.Log("AudioSource " + name + " " + what + (mute ? " (muted)" : "")); }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
