// Stand-in for UnityEngine's AudioSource and AudioClip: there is no audio device; a source only records that it was played.
namespace UnityEngine
{
    public partial class AudioClip : Object { }

    public partial class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }
        public void PlayOneShot(AudioClip clip) => isPlaying = true;
    }
}
