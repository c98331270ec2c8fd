// Stand-in for Unity's UGUI package (UnityEngine.UI, UnityEngine.EventSystems): graphics record
// their sprite and material only; nothing is drawn.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : EventSystems.UIBehaviour
    {
        static Material _defaultGraphicMaterial;
        Material _material;

        public virtual Material defaultMaterial => _defaultGraphicMaterial ??= new Material("Default UI Material");

        // The assigned material, or the default UI material when none is set.
        public virtual Material material
        {
            get => _material != null ? _material : defaultMaterial;
            set => _material = value;
        }

        // No material modifiers in the stand-in: the material itself is rendered.
        public virtual Material materialForRendering => material;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }
}
