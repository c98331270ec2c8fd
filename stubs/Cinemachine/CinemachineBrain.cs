// Stand-in for Unity's Cinemachine package: the brain, which puts its camera at the pose of the
// live virtual camera each frame, and the blend settings it keeps (it always cuts).
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlenderSettings CustomBlends;
        public CinemachineBlendDefinition DefaultBlend;

        // The enabled camera with the highest Priority; a tie goes to the one raised or enabled last.
        public ICinemachineCamera ActiveVirtualCamera
        {
            get
            {
                CinemachineVirtualCameraBase best = null;
                foreach (var cam in Engine.Components<CinemachineVirtualCameraBase>())
                    if (best == null || cam.Priority > best.Priority || (cam.Priority == best.Priority && cam._activation > best._activation))
                        best = cam;
                return best;
            }
        }

        internal override void EngineLateUpdate()
        {
            if (!(ActiveVirtualCamera is CinemachineVirtualCameraBase cam)) return;
            Transform pose = cam.transform;
            Vector3 position = pose.position;
            if (cam.TryGetComponent(out CinemachineCameraOffset offset) && offset.enabled)
                position += pose.rotation * offset.Offset;
            transform.position = position;
            transform.rotation = pose.rotation;
        }
    }

    public class CinemachineBlenderSettings : ScriptableObject { }

    public struct CinemachineBlendDefinition
    {
        public enum Styles { Cut, EaseInOut }

        public Styles Style;
        public float Time;

        public CinemachineBlendDefinition(Styles style, float time)
        {
            Style = style;
            Time = time;
        }
    }
}
