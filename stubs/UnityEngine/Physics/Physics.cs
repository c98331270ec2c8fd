// Stand-in for Unity's physics module: scene queries over the live colliders, and the physics step
// (bodies fall and move, are pushed out of colliders, trigger and collision messages).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        internal Vector3 _point, _normal;
        internal float _distance;
        internal Collider _collider;

        public Vector3 point => _point;
        public Vector3 normal => _normal;
        public float distance => _distance;
        public Collider collider => _collider;

        // The Rigidbody's transform when the collider has one, as in Unity.
        public Transform transform => _collider == null ? null : (_collider.Body is Rigidbody body ? body.transform : _collider.transform);
    }

    public struct ContactPoint
    {
        internal Vector3 _point;
        public Vector3 point => _point;
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
    }

    public static class Physics
    {
        const int AllLayers = -1;
        const int DefaultRaycastLayers = ~(1 << 2);     // every layer but "Ignore Raycast"
        const float ContactOffset = 0.01f;
        const float SleepSpeed = 0.1f;                  // Unity's sleep threshold 0.005 = v^2 / 2
        const float Friction = 0.6f;                    // Unity's default material
        const float MaxMove = 0.1f;                     // longest move between push-outs
        const float Tolerance = 1e-5f;                  // overlaps shallower than this are rounding

        sealed class Contact
        {
            public Collider A, B;
            public GameObject BodyA, BodyB;
            public bool Trigger;
        }

        static Dictionary<(int, int), Contact> _contacts = new Dictionary<(int, int), Contact>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        [ModuleInitializer]
        internal static void Register() => Engine.PhysicsStep += Step;

        #region Queries

        // Enabled colliders on active objects, in the mask, triggers unless ignored.
        static List<Collider> Candidates(int layerMask, QueryTriggerInteraction query) =>
            Engine.Components<Collider>().FindAll(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0
                && !(c.isTrigger && query == QueryTriggerInteraction.Ignore));

        static List<Collider> Overlap(Shape shape, int layerMask, QueryTriggerInteraction query)
        {
            Bounds b = shape.Bounds;
            return Candidates(layerMask, query).FindAll(c => c.bounds.Intersects(b) && Shape.Depth(c.Shape, shape, out _) > Tolerance);
        }

        static int Fill(List<Collider> found, Collider[] results)
        {
            int n = Mathf.Min(found.Count, results.Length);
            found.CopyTo(0, results, 0, n);
            return n;
        }

        static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = float.PositiveInfinity;
            foreach (var c in Candidates(layerMask, query))
            {
                float t = c.Shape.Sweep(origin, dir, maxDistance, radius);
                if (t >= 0f && t < best) { best = t; hitInfo._collider = c; }
            }
            if (hitInfo._collider == null) return false;
            hitInfo._collider.Shape.Surface(origin + dir * best, dir, out hitInfo._point, out hitInfo._normal);
            hitInfo._distance = best;
            return true;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray.origin, 0f, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlap(Shape.Capsule(position, position, radius), layerMask, queryTriggerInteraction).Count > 0;

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlap(Shape.Capsule(position, position, radius), layerMask, queryTriggerInteraction).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(Overlap(Shape.Capsule(position, position, radius), layerMask, queryTriggerInteraction), results);

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(Overlap(Shape.Capsule(point0, point1, radius), layerMask, queryTriggerInteraction), results);

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(Overlap(Shape.Box(center, orientation, halfExtents), layerMask, queryTriggerInteraction), results);

        // The direction and distance that move colliderA, at its given pose, out of colliderB.
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            distance = Shape.Depth(colliderA.ShapeAt(positionA, rotationA), colliderB.ShapeAt(positionB, rotationB), out direction);
            if (distance > Tolerance) return true;
            direction = Vector3.zero;
            distance = 0f;
            return false;
        }

        #endregion

        #region Step

        static bool Dynamic(Rigidbody body) => body != null && !body.isKinematic;

        // Jointed bodies of one ragdoll do not collide with each other.
        static bool Jointed(Rigidbody a, Rigidbody b) => a != null && b != null && a.transform.root == b.transform.root
            && (a.GetComponent<CharacterJoint>() != null || b.GetComponent<CharacterJoint>() != null);

        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            Collider[] cols = Engine.Components<Collider>().FindAll(c => c.enabled).ToArray();
            Rigidbody[] owners = cols.Select(c => c.Body).ToArray();
            List<Rigidbody> bodies = Engine.Components<Rigidbody>();
            Vector3[] start = bodies.Select(b => b.transform.position).ToArray();
            for (int i = 0; i < bodies.Count; i++)
            {
                Rigidbody body = bodies[i];
                if (body.isKinematic) { body._slowSteps++; continue; }
                // World pose of its own: a body is not carried by a parent body that moved before it.
                body.transform.position = start[i];
                body._velocity += gravity * dt;
                int steps = Mathf.Clamp(Mathf.CeilToInt(body._velocity.magnitude * dt / MaxMove), 1, 20);
                for (int s = 0; s < steps; s++)
                {
                    body.transform.position += body._velocity * (dt / steps);
                    PushOut(body, cols, owners);
                }
                body._slowSteps = body._velocity.magnitude < SleepSpeed ? body._slowSteps + 1 : 0;
            }
            Contacts(cols, owners);
        }

        // Moves the body out of the solid colliders its own solid colliders overlap, and takes the
        // velocity into them away (friction slows the rest).
        static void PushOut(Rigidbody body, Collider[] cols, Rigidbody[] owners)
        {
            for (int i = 0; i < cols.Length; i++)
            {
                if (owners[i] != body || cols[i].isTrigger) continue;
                for (int j = 0; j < cols.Length; j++)
                {
                    if (cols[j].isTrigger || owners[j] == body || Jointed(body, owners[j])) continue;
                    Shape a = cols[i].Shape, b = cols[j].Shape;
                    if (!a.Bounds.Intersects(b.Bounds)) continue;
                    float depth = Shape.Depth(a, b, out Vector3 n);
                    if (depth <= Tolerance) continue;
                    body.transform.position += n * depth;
                    float vn = Vector3.Dot(body._velocity, n);
                    if (vn >= 0f) continue;
                    Vector3 v = body._velocity - n * vn;
                    float vt = v.magnitude;
                    body._velocity = vt > 0f ? v * (Mathf.Max(0f, vt + Friction * vn) / vt) : v;
                }
            }
        }

        // Finds the touching pairs and sends Enter, Stay and Exit to both sides: triggers when a side
        // has a Rigidbody, collisions of solid colliders when a side has a non-kinematic one.
        static void Contacts(Collider[] cols, Rigidbody[] owners)
        {
            var shapes = cols.Select(c => c.Shape).ToArray();
            var bounds = shapes.Select(s => s.Bounds).ToArray();
            for (int i = 0; i < bounds.Length; i++) bounds[i].Expand(2f * ContactOffset);
            var now = new Dictionary<(int, int), Contact>();
            for (int i = 0; i < cols.Length; i++)
                for (int j = i + 1; j < cols.Length; j++)
                {
                    Rigidbody ra = owners[i], rb = owners[j];
                    if (ra == rb || Jointed(ra, rb)) continue;
                    bool trigger = cols[i].isTrigger || cols[j].isTrigger;
                    if (!trigger && !Dynamic(ra) && !Dynamic(rb)) continue;
                    if (!bounds[i].Intersects(bounds[j]) || Shape.Depth(shapes[i], shapes[j], out _) <= -ContactOffset) continue;
                    now[Key(cols[i], cols[j])] = new Contact
                    {
                        A = cols[i], B = cols[j], Trigger = trigger,
                        BodyA = ra != null ? ra.gameObject : null, BodyB = rb != null ? rb.gameObject : null
                    };
                }
            var before = _contacts;
            _contacts = now;
            foreach (var pair in before)
                if (!now.TryGetValue(pair.Key, out var c) || c.Trigger != pair.Value.Trigger) Notify(pair.Value, "Exit");
            foreach (var pair in now)
                Notify(pair.Value, before.TryGetValue(pair.Key, out var c) && c.Trigger == pair.Value.Trigger ? "Stay" : "Enter");
        }

        static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        static void Notify(Contact c, string phase)
        {
            string message = (c.Trigger ? "OnTrigger" : "OnCollision") + phase;
            Deliver(c.A, c.BodyA, c.B, c.BodyB, message, c.Trigger, phase == "Exit");
            Deliver(c.B, c.BodyB, c.A, c.BodyA, message, c.Trigger, phase == "Exit");
        }

        // To the collider's object and, when it is another, to its Rigidbody's object.
        static void Deliver(Collider self, GameObject selfBody, Collider other, GameObject otherBody, string message, bool trigger, bool exit)
        {
            object arg = other;
            if (!trigger)
                arg = new Collision
                {
                    gameObject = other.gameObject,
                    transform = otherBody != null ? otherBody.transform : other.transform,
                    contacts = exit ? new ContactPoint[0] : new[] { new ContactPoint { _point = other.ClosestPoint(self.bounds.center) } }
                };
            GameObject go = self.gameObject;
            if (go != null && go.activeInHierarchy) Engine.Send(go, message, arg);
            if (selfBody != null && selfBody != go && selfBody.activeInHierarchy) Engine.Send(selfBody, message, arg);
        }

        #endregion
    }
}
