// Stand-in for Unity's Cinemachine package: the camera components the game tunes. They record
// their values; the stand-in does not move cameras by them (the brain applies only the offset).
using UnityEngine;

namespace Unity.Cinemachine
{
    public struct InputAxis
    {
        public float Value;
    }

    public static class Cinemachine3OrbitRig
    {
        public struct Orbit
        {
            public float Radius;
            public float Height;
        }

        public struct Settings
        {
            public Orbit Top;
            public Orbit Center;
            public Orbit Bottom;
        }
    }

    public class CinemachineOrbitalFollow : MonoBehaviour
    {
        public InputAxis HorizontalAxis;
        public Cinemachine3OrbitRig.Settings Orbits;
    }

    // Shifts the camera's pose by Offset in the camera's own axes.
    public class CinemachineCameraOffset : MonoBehaviour
    {
        public Vector3 Offset;
    }

    public class CinemachineInputAxisController : MonoBehaviour { }
}
