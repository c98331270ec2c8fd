// Stand-in for Unity's Cinemachine package: impulses. A source records each impulse it generates
// with the manager; nothing shakes.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineImpulseSource : MonoBehaviour
    {
        public void GenerateImpulse(float force) => CinemachineImpulseManager.Instance.Events.Add((this, force));
    }

    public class CinemachineImpulseManager
    {
        public static CinemachineImpulseManager Instance { get; } = new CinemachineImpulseManager();

        // The impulses generated since the last Clear.
        internal readonly List<(CinemachineImpulseSource source, float force)> Events = new List<(CinemachineImpulseSource, float)>();

        public void Clear() => Events.Clear();
    }
}
