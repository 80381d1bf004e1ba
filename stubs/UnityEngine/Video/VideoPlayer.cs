// Stand-in for UnityEngine.Video's VideoPlayer: keeps its play/pause state and speed; no video is decoded.
namespace UnityEngine.Video
{
    public partial class VideoPlayer : Behaviour
    {
        public float playbackSpeed = 1f;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
    }
}
