// Stand-in for Unity's particle system module (UnityEngine.ParticleSystem): a system records
// whether it plays; stopping it sends OnParticleSystemStopped to its object. No particles.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        bool _isPlaying;

        public bool isPlaying => _isPlaying;

        public void Play(bool withChildren = true)
        {
            foreach (var system in Systems(withChildren)) system._isPlaying = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var system in Systems(withChildren))
            {
                system._isPlaying = false;
                Engine.Send(system.gameObject, "OnParticleSystemStopped", null);
            }
        }

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}
