// Stand-in for Unity's animation module (UnityEngine): blank animation assets. A controller has
// no states, so it lists no clips; a clip has no keys, so its length is 0.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips => new AnimationClip[0];
    }

    public class AnimatorOverrideController : RuntimeAnimatorController { }

    public class AnimationClip : Object
    {
        public float length => 0f;
    }
}
