// Stand-in for the Unity engine: a VideoPlayer that requests its URL (an HTTP failure raises errorReceived),
// then prepares, starts, and ends after a fixed length of game time (the video is a blank placeholder).
namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public delegate void TimeEventHandler(VideoPlayer source, double seconds);

        /// <summary>
        /// frameDropped, seekCompleted, frameReady and clockResyncOccurred are never raised here,
        /// unlike in Unity.
        /// </summary>
        public event EventHandler prepareCompleted, started, loopPointReached, frameDropped, seekCompleted;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;
        public event TimeEventHandler clockResyncOccurred;

        internal const double Length = 10.0;

        public VideoSource source;
        public string url;
        public bool playOnAwake = true;
        public bool isLooping;
        public VideoAudioOutputMode audioOutputMode;
        public ushort controlledAudioTrackCount;

        WWW request;
        bool playWhenPrepared;
        double position;

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public Texture texture { get; private set; }

        /// <summary>
        /// Both audio-track calls do nothing here, whereas Unity enables the track or routes it to
        /// the given AudioSource.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }

        public void Prepare()
        {
            if (request != null || isPrepared) return;
            Debug.Log("VideoPlayer: prepare " + url);
            request = new WWW(url);
        }

        public void Play()
        {
            if (!isPrepared) { playWhenPrepared = true; Prepare(); return; }
            if (isPlaying) return;
            Debug.Log("VideoPlayer: play " + url);
            isPlaying = true;
            if (started != null) started(this);
        }

        public void Stop()
        {
            if (isPlaying || isPrepared) Debug.Log("VideoPlayer: stop " + url);
            isPlaying = isPrepared = playWhenPrepared = false;
            request = null;
            position = 0;
        }

        internal override bool StandInBusy() { return request != null; }

        internal override void StandInFrame()
        {
            if (request != null && request.isDone)
            {
                string error = request.error;
                request = null;
                if (!string.IsNullOrEmpty(error))
                {
                    if (errorReceived != null) errorReceived(this, error);
                    return;
                }
                isPrepared = true;
                texture = new Texture2D(1, 1) { name = "VideoTexture" };
                if (prepareCompleted != null) prepareCompleted(this);
                if (playWhenPrepared) Play();
            }
            else if (isPlaying)
            {
                position += Time.deltaTime;
                if (position < Length) return;
                position = 0;
                isPlaying = isLooping;
                Debug.Log("VideoPlayer: end of " + url);
                if (loopPointReached != null) loopPointReached(this);
            }
        }
    }
}
