// Stand-in for Unity's Animation Rigging package (UnityEngine.Animations.Rigging): constraints
// record their weight and data; no pose is solved.
namespace UnityEngine.Animations.Rigging
{
    [RequireComponent(typeof(Animator))]
    public class RigBuilder : MonoBehaviour { }

    [System.Serializable]
    public struct MultiAimConstraintData
    {
        public Vector3 offset { get; set; }
    }

    public class MultiAimConstraint : MonoBehaviour
    {
        float _weight = 1f;
        MultiAimConstraintData _data;

        public float weight { get => _weight; set => _weight = Mathf.Clamp01(value); }
        public ref MultiAimConstraintData data => ref _data;
    }

    public class TwoBoneIKConstraint : MonoBehaviour
    {
        float _weight = 1f;

        public float weight { get => _weight; set => _weight = Mathf.Clamp01(value); }
    }
}
