/*
 * Streams a movie from a URL into this object's RawImage. Each Play removes the previous
 * VideoPlayer and AudioSource, adds fresh ones, shows the loading object and prepares the clip.
 * Playback starts when preparation completes, and the image switches to the video texture once the
 * clip has started. Stop runs on a skip click, a player error or the end of a non-looping clip; it
 * removes the components and raises VideoStopped. The skip button appears 5 seconds after Play.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Assets.Scripts
{
    public class VideoStream : MonoBehaviour
    {
        public delegate void EventHandler();

        public AudioMixerGroup AudioMixerGroup;

        public GameObject LoadingGameObject;
        
        public Button SkipButton;

        private RawImage _image;

        private Color _loadingColor;

        private Texture _loadingTexture;

        private VideoPlayer _videoPlayer;

        private AudioSource _audioSource;
        
        public bool IsPlaying
        {
            get { return _videoPlayer != null && this._videoPlayer.isPlaying; }
        }

        public event EventHandler VideoStopped;

        private void Awake()
        {
            // Lets playback continue while the application is not focused.
            Application.runInBackground = true;
            this._image = gameObject.GetComponent<RawImage>();
            if (this._image != null)
            {
                // The image's starting texture and color are kept as the loading look that each
                // Play restores.
                _loadingTexture = this._image.texture;
                this._loadingColor = this._image.color;
            }
            if (SkipButton != null)
            {
                // Skipping simply calls Stop. The button stays hidden until ShowSkipButton reveals
                // it.
                SkipButton.onClick.AddListener(Stop);
                SkipButton.gameObject.SetActive(false);
            }
        }

        private void Init(string movieUrl, bool loop = false)
        {
            this._videoPlayer = gameObject.AddComponent<VideoPlayer>();
            this._audioSource = gameObject.AddComponent<AudioSource>();
            this._videoPlayer.playOnAwake = false;
            this._videoPlayer.isLooping = loop;
            this._audioSource.playOnAwake = false;
            this._audioSource.loop = loop;
            this._audioSource.outputAudioMixerGroup = this.AudioMixerGroup;
            this._videoPlayer.source = VideoSource.Url;
            this._videoPlayer.url = movieUrl;
            // Only audio track 0 is played, and it goes through the AudioSource so it reaches
            // AudioMixerGroup.
            this._videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            this._videoPlayer.controlledAudioTrackCount = 1;
            this._videoPlayer.EnableAudioTrack(0, true);
            this._videoPlayer.SetTargetAudioSource(0, this._audioSource);
            this._videoPlayer.clockResyncOccurred += delegate (VideoPlayer source, double seconds)
            {
                Debug.Log("clockResyncOccurred:" + seconds);
            };
            this._videoPlayer.errorReceived += delegate (VideoPlayer source, string message)
            {
                Debug.LogError("errorReceived:" + message);
                // An error goes through Stop, so VideoStopped listeners see it the same way as a
                // normal end.
                this.Stop();
            };
            this._videoPlayer.frameDropped += delegate (VideoPlayer source)
            {
                Debug.LogWarning("frameDropped");
            };
            this._videoPlayer.frameReady += delegate (VideoPlayer source, long idx)
            {
                Debug.Log("frameReady: " + idx);
            };
            this._videoPlayer.seekCompleted += delegate (VideoPlayer source)
            {
                Debug.Log("seekCompleted");
            };
        }

        private void Clean()
        {
            Destroy(this.gameObject.GetComponent<VideoPlayer>());
            Destroy(this.gameObject.GetComponent<AudioSource>());
        }

        private void Hide()
        {
        }

        public void Play(string movieUrl, bool loop = false)
        {
            // Clearing first keeps repeated Play calls from stacking extra players on the object.
            Clean();
            this.LoadingGameObject.SetActive(true);
            Init(movieUrl, loop);
            Debug.Log("Play movie from "+movieUrl);
            // The loading look is restored only when an earlier run replaced it with the video
            // texture.
            if (this._image !=null && this._image.texture!=_loadingTexture)
            {
                Debug.Log("Set "+_loadingTexture+" as loading texture");
                this._image.texture = _loadingTexture;
                this._image.color = this._loadingColor;
            }
            // Handlers are attached before Prepare so prepareCompleted cannot be missed.
            AddListeners();
            this._videoPlayer.Prepare();
            StartCoroutine(ShowSkipButton(5f));
        }

        public void Stop()
        {
            // Play must have run first, because _videoPlayer is created only there.
            this._videoPlayer.Stop();
            // the skip button's delay ends with the video
            StopAllCoroutines();
            if (SkipButton != null)
            {
                SkipButton.gameObject.SetActive(false);
            }
            RemoveListeners();
            Clean();
            // The URL is still readable because Destroy takes effect only at the end of the frame.
            Debug.Log("Stop playing from "+this._videoPlayer.url);
            if (VideoStopped != null)
            {
                VideoStopped();
            }
        }

        private IEnumerator ShowSkipButton(float delay)
        {
            yield return new WaitForSeconds(delay);
            if (SkipButton != null)
            {
                Debug.Log("Show skip button");
                SkipButton.gameObject.SetActive(true);
            }
        }

        #region Listeners

        private void AddListeners()
        {
            this._videoPlayer.prepareCompleted += OnPrepareCompleted;
            this._videoPlayer.started += OnPlayingStarted;
            this._videoPlayer.loopPointReached += OnLoopPointReached;
        }

        private void RemoveListeners()
        {
            this._videoPlayer.prepareCompleted -= OnPrepareCompleted;
            this._videoPlayer.started -= OnPlayingStarted;
            this._videoPlayer.loopPointReached -= OnLoopPointReached;
        }

        private void OnLoopPointReached(VideoPlayer source)
        {
            // A looping clip keeps playing, and only a non-looping clip stops here.
            if (!source.isLooping)
            {
                Stop();
            }
        }

        private void OnPlayingStarted(VideoPlayer source)
        {
            Debug.Log("started playing from "+source.url);
            Debug.Log("Set "+ this._image + " as movie texture");
            if (this._image !=null)
            {
                // The texture is swapped only once playback starts, so the loading look stays
                // until then.
                this._image.texture = source.texture;
            }
        }

        private void OnPrepareCompleted(VideoPlayer source)
        {
            Debug.Log("prepareCompleted: "+ source.url);
            // Hides the loading object, then starts the prepared clip, which later raises started.
            this.LoadingGameObject.SetActive(false);
            source.Play();
        }

        #endregion
    }
}
