// Stand-in for Unity's Cinemachine package: the virtual cameras. A camera's pose is its own
// transform (the stand-in runs no rig math); the brain picks among the enabled ones by Priority.
using UnityEngine;

namespace Unity.Cinemachine
{
    public interface ICinemachineCamera { }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        static long _nextActivation;

        [SerializeField] int _priority;
        internal long _activation;

        // A camera raised or enabled later wins a tie.
        public int Priority
        {
            get => _priority;
            set
            {
                if (value > _priority) _activation = ++_nextActivation;
                _priority = value;
            }
        }

        internal override void OnEngineEnable() => _activation = ++_nextActivation;
    }

    public class CinemachineCamera : CinemachineVirtualCameraBase { }

    // Shots are not scored: its pose is its own transform.
    public class CinemachineClearShot : CinemachineVirtualCameraBase { }
}
