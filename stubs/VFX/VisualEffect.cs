// Stand-in for Unity's Visual Effect Graph package (UnityEngine.VFX): a visual effect records
// whether it was played or stopped; nothing is simulated.
namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        bool _awake;

        public void Play() => _awake = true;
        public void Stop() => _awake = false;

        // Its systems are awake from Play until Stop.
        public bool HasAnySystemAwake() => _awake;
    }
}
