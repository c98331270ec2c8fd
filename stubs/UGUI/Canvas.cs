// Stand-in for Unity's UI module (UnityEngine.Canvas): a behaviour that only records enabled.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour { }
}
