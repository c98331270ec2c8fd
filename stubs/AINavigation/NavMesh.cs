// Stand-in for Unity's AI Navigation package (UnityEngine.AI): the navigation mesh is the top of the
// static ground (enabled colliders without a Rigidbody, not triggers); a sampled point drops onto the
// ground below it, and an agent walks straight to its destination, dropped onto the ground likewise.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        const float Lift = 0.01f;   // the ray starts this far above the point, so that a point on the ground finds it

        static readonly string[] _areas = { "Walkable", "Not Walkable", "Jump" };

        // The ground straight below the point within maxDistance; false where there is none.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            Vector3 from = sourcePosition + Vector3.up * Lift;
            float best = float.PositiveInfinity;
            Collider ground = null;
            foreach (var c in Engine.Components<Collider>())
            {
                if (!c.enabled || c.isTrigger || c.Body != null) continue;
                float t = c.Shape.Sweep(from, Vector3.down, maxDistance + Lift, 0f);
                if (t >= 0f && t < best) { best = t; ground = c; }
            }
            if (ground == null) return false;
            // The surface point nearest a spot just above where the ray met it: exactly on the ground.
            ground.Shape.Surface(from + Vector3.down * (best - Lift / 2), Vector3.down, out Vector3 point, out _);
            hit.position = point;
            return true;
        }

        public static int GetAreaFromName(string areaName) => System.Array.IndexOf(_areas, areaName);
    }

    public class NavMeshAgent : Behaviour
    {
        const float Height = 2f;    // Unity's default agent height

        float _speed = 3.5f;
        float _angularSpeed = 120f;
        int _avoidancePriority = 50;
        Vector3 _destination;
        bool _hasPath;

        public float speed { get => _speed; set => _speed = value; }
        public float angularSpeed { get => _angularSpeed; set => _angularSpeed = value; }
        public int avoidancePriority { get => _avoidancePriority; set => _avoidancePriority = value; }

        // Without a path the destination is where the agent stands.
        public Vector3 destination
        {
            get => _hasPath ? _destination : transform.position;
            set => SetDestination(value);
        }

        public Vector3 nextPosition => transform.position;

        // The target is dropped onto the ground within the agent's height; one with none below is refused.
        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            if (!NavMesh.SamplePosition(target, out NavMeshHit hit, Height, NavMesh.AllAreas)) return false;
            _destination = hit.position;
            _hasPath = true;
            return true;
        }

        public void ResetPath() => _hasPath = false;

        // A disabled or inactive agent drops its path.
        internal override void OnEngineDisable() => _hasPath = false;

        // Late package update: a straight step at speed, turning toward the way at angularSpeed.
        internal override void EngineLateUpdate()
        {
            if (!_hasPath) return;
            Vector3 position = transform.position;
            Vector3 way = _destination - position;
            transform.position = Vector3.MoveTowards(position, _destination, _speed * Time.deltaTime);
            way.y = 0f;
            if (way.sqrMagnitude > 0f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(way), _angularSpeed * Time.deltaTime);
            if (transform.position == _destination) _hasPath = false;
        }
    }
}
