// Stand-in for Unity's Universal Render Pipeline package (UnityEngine.Rendering.Universal): a decal
// projector records its size only; nothing is projected.
namespace UnityEngine.Rendering.Universal
{
    public class DecalProjector : MonoBehaviour
    {
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
    }
}
