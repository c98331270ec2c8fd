// Stand-in for Unity's physics module: Box, Sphere and Capsule colliders, shaped by their centre,
// size, radius and height under the transform's position, rotation and lossyScale.
namespace UnityEngine
{
    public abstract class Collider : Component
    {
        bool _enabled = true;
        bool _isTrigger;

        public bool enabled { get => _enabled; set => _enabled = value; }
        public bool isTrigger { get => _isTrigger; set => _isTrigger = value; }
        public Bounds bounds => Shape.Bounds;

        public Vector3 ClosestPoint(Vector3 position) => Shape.Closest(position);

        internal Shape Shape => ShapeAt(transform.position, transform.rotation);
        internal abstract Shape ShapeAt(Vector3 position, Quaternion rotation);

        internal Vector3 WorldCenter(Vector3 center, Vector3 position, Quaternion rotation) =>
            position + rotation * Vector3.Scale(transform.lossyScale, center);

        internal float MaxScale(bool withY)
        {
            Vector3 s = transform.lossyScale;
            float m = Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            return withY ? Mathf.Max(m, Mathf.Abs(s.y)) : m;
        }

        // The Rigidbody the collider belongs to: on its object or the nearest parent.
        internal Rigidbody Body
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.TryGetComponent(out Rigidbody body)) return body;
                return null;
            }
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 _center;
        Vector3 _size = Vector3.one;

        public Vector3 center { get => _center; set => _center = value; }
        public Vector3 size { get => _size; set => _size = value; }

        internal override Shape ShapeAt(Vector3 position, Quaternion rotation) =>
            Shape.Box(WorldCenter(_center, position, rotation), rotation, Vector3.Scale(_size, transform.lossyScale) * 0.5f);
    }

    public class SphereCollider : Collider
    {
        Vector3 _center;
        float _radius = 0.5f;

        public Vector3 center { get => _center; set => _center = value; }
        public float radius { get => _radius; set => _radius = value; }

        internal override Shape ShapeAt(Vector3 position, Quaternion rotation)
        {
            Vector3 c = WorldCenter(_center, position, rotation);
            return Shape.Capsule(c, c, _radius * MaxScale(true));
        }
    }

    // Upright (Y axis) capsules only.
    public class CapsuleCollider : Collider
    {
        Vector3 _center;
        float _radius = 0.5f;
        float _height = 2f;

        public Vector3 center { get => _center; set => _center = value; }
        public float radius { get => _radius; set => _radius = value; }
        public float height { get => _height; set => _height = value; }

        internal override Shape ShapeAt(Vector3 position, Quaternion rotation)
        {
            Vector3 c = WorldCenter(_center, position, rotation);
            float r = _radius * MaxScale(false);
            Vector3 half = rotation * Vector3.up * Mathf.Max(_height * Mathf.Abs(transform.lossyScale.y) * 0.5f - r, 0f);
            return Shape.Capsule(c - half, c + half, r);
        }
    }
}
