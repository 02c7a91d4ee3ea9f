/*
 * Plays music and sound effects as one SoundManagerState allows, keeps a static Instance and
 * survives scene loads. Awake reads the state from PlayerPrefs, defaulting to All when nothing was
 * saved. Start and every real change of State call PlayMusic, which starts or stops the music
 * source. SavePlayerPref writes the state back only when it is called. MusicEnabled and SfxEnabled
 * are views on State: setting one rebuilds State from the new value and the other flag.
 */
using System.Linq;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// Kept across screens (tagged NeverDestroy): plays the music and the sound effects that State allows.
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        private const string StatePrefKey = "SoundManagerState";

        public static SoundManager Instance { get; private set; }

        public AudioSource MusicSource;
        public AudioSource SfxSource;
        public AudioClip[] SfxClips;

        private SoundManagerState _state;
        private SoundManagerState _lastState;

        public SoundManagerState State
        {
            get { return _state; }
            set
            {
                // the state before this assignment, even an unchanged one, is what ResetLastState restores
                _lastState = _state;
                if (_state == value)
                    return;

                Debug.Log("SoundManagerState: " + _state + " > " + value);
                _state = value;

                PlayMusic();
            }
        }

        public bool MusicEnabled
        {
            get { return State == SoundManagerState.All || State == SoundManagerState.MusicOnly; }
            // Example: with State SfxOnly, setting MusicEnabled to true reads SfxEnabled as true
            // and gives All. Setting it back to false gives SfxOnly again.
            set { State = value ? (SfxEnabled ? SoundManagerState.All : SoundManagerState.MusicOnly) : (SfxEnabled ? SoundManagerState.SfxOnly : SoundManagerState.Mute); }
        }

        public bool SfxEnabled
        {
            get { return State == SoundManagerState.All || State == SoundManagerState.SfxOnly; }
            set { State = value ? (MusicEnabled ? SoundManagerState.All : SoundManagerState.SfxOnly) : (MusicEnabled ? SoundManagerState.MusicOnly : SoundManagerState.Mute); }
        }

        private void Awake()
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // Awake writes the fields directly, bypassing the setter, so neither the log nor
            // PlayMusic runs before Start. The cast accepts any stored integer.
            _state = (SoundManagerState) PlayerPrefs.GetInt(StatePrefKey, (int) SoundManagerState.All);
            _lastState = _state;
        }

        private void Start()
        {
            PlayMusic();
        }

        public void SavePlayerPref()
        {
            PlayerPrefs.SetInt(StatePrefKey, (int) State);
            PlayerPrefs.Save();
        }

        public void ResetLastState()
        {
            State = _lastState;
        }

        public void PlayMusic()
        {
            if (!MusicEnabled)
            {
                MusicSource.Stop();
            }
            else if (!MusicSource.isPlaying)
            {
                MusicSource.Play();
            }
        }

        public void PlaySfx(string clipName, float volume, float pitch)
        {
            if (!SfxEnabled)
                return;

            // FirstOrDefault gives null when no clip has that name. The pitch is set on the shared
            // SfxSource and stays until the next call.
            var clip = SfxClips.FirstOrDefault(c => c.name == clipName);

            SfxSource.pitch = pitch;
            SfxSource.PlayOneShot(clip, volume);
        }
    }
}
