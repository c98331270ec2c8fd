// Stand-in for Unity's render pipeline core (UnityEngine.Rendering): the compare function used by
// stencil material properties.
namespace UnityEngine.Rendering
{
    public enum CompareFunction
    {
        NotEqual = 6,
    }
}
