// Stand-in for Unity's AI Navigation package (UnityEngine.AI): the whole world is walkable, so a
// sampled point is the point itself and an agent walks straight to its destination.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        static readonly string[] _areas = { "Walkable", "Not Walkable", "Jump" };

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        public static int GetAreaFromName(string areaName) => System.Array.IndexOf(_areas, areaName);
    }

    public class NavMeshAgent : Behaviour
    {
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

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            _destination = target;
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
