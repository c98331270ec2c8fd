// Stand-in for Unity's audio module (UnityEngine.AudioSource): a source records its pitch and
// whether it was played; no sound is made.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        float _pitch = 1f;
        bool _isPlaying;

        public float pitch { get => _pitch; set => _pitch = value; }
        public bool isPlaying => _isPlaying;

        public void Play() => _isPlaying = true;
    }
}
