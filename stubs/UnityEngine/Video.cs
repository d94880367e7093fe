// Stands in for UnityEngine.Video.VideoPlayer. There is no video decoder: Prepare and Play do nothing,
// the player is never prepared or playing, reports no frames and raises neither prepareCompleted nor
// loopPointReached; the settings it is given are kept.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public string url;
        public RenderTexture targetTexture;
        public double time;
        public bool isLooping;
        public float playbackSpeed = 1;

        public bool isPlaying => false;
        public bool isPrepared => false;
        public bool canSetPlaybackSpeed => true;
        public long frame => 0;
        public ulong frameCount => 0;
        public float frameRate => 0;
        public uint width => 0;
        public uint height => 0;

        public void Prepare()
        {
        }

        public void Play()
        {
        }

        public void Pause()
        {
        }

        public void Stop()
        {
        }
    }
}
