// Stand-in for Unity's rendering in the core module (UnityEngine): materials, renderers, sprites,
// textures and gizmos record the values set on them; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            _floats = new Dictionary<string, float>(source._floats);
        }

        internal Material(string name) => this.name = name;

        public Color color { get; set; } = Color.white;

        public void SetInt(string name, int value) => _floats[name] = value;
        public int GetInt(string name) => _floats.TryGetValue(name, out float value) ? (int)value : 0;
    }

    public class Renderer : Component
    {
        Material _material;
        bool _instanced;

        public bool enabled { get; set; } = true;

        // Reading it gives this renderer its own copy of the assigned material, once.
        public Material material
        {
            get
            {
                if (!_instanced && _material != null)
                {
                    _material = new Material(_material) { name = _material.name + " (Instance)" };
                    _instanced = true;
                }
                return _material;
            }
            set
            {
                _material = value;
                _instanced = false;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class Sprite : Object { }

    public class Texture2D : Object { }

    // Editor drawing: nothing is drawn or kept.
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
