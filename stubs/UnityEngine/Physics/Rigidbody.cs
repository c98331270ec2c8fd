// Stand-in for Unity's physics module: Rigidbody (moved by the physics step, see Physics.cs), its
// interpolation and collision detection settings (recorded), and CharacterJoint.
namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public enum CollisionDetectionMode { Discrete = 0, ContinuousDynamic = 2 }

    public class Rigidbody : Component
    {
        internal const int SleepSteps = 10;

        internal Vector3 _velocity;
        internal int _slowSteps;
        bool _isKinematic;

        public Vector3 linearVelocity
        {
            get => _velocity;
            set { _velocity = value; if (value.sqrMagnitude > 0f) _slowSteps = 0; }
        }

        // Recorded: bodies do not turn.
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get => _isKinematic; set { _isKinematic = value; _slowSteps = 0; } }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        // Asleep once it has moved slower than Unity's sleep threshold for a few steps.
        public bool IsSleeping() => _slowSteps >= SleepSteps;

        // Unity's explosion: along the line from the explosion centre (lowered by upwardsModifier) to
        // the body's centre, fading linearly to nothing at the radius (full force when the radius is
        // 0); applied as ForceMode.Force over one fixed step on Unity's default mass of 1.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f)
        {
            Vector3 centre = TryGetComponent(out Collider col) ? col.bounds.center : transform.position;
            float distance = Vector3.Distance(centre, explosionPosition);
            if (explosionRadius > 0f && distance > explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 dir = (centre - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            linearVelocity += dir * (explosionForce * scale * Time.fixedDeltaTime);
        }
    }

    public class CharacterJoint : Component { }
}
