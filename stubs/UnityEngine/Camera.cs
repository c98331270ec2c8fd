// Stand-in for Unity's core module (UnityEngine): Camera, a perspective view (16:9) from its
// transform; main is the first enabled camera tagged "MainCamera".
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        const float Aspect = 16f / 9f;
        const float NearClipPlane = 0.3f;

        [SerializeField] float _fieldOfView = 60f;

        public static Camera main
        {
            get
            {
                foreach (var camera in Engine.Components<Camera>())
                    if (camera.CompareTag("MainCamera")) return camera;
                return null;
            }
        }

        // Vertical, in degrees.
        public float fieldOfView { get => _fieldOfView; set => _fieldOfView = value; }

        // The ray from the near plane through a point of the view (0..1 across and up).
        public Ray ViewportPointToRay(Vector3 position)
        {
            float tan = MathF.Tan(_fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 direction = transform.rotation * new Vector3((position.x * 2f - 1f) * tan * Aspect, (position.y * 2f - 1f) * tan, 1f);
            return new Ray(transform.position + direction * NearClipPlane, direction);
        }
    }
}
