// Stand-in for Unity's engine API (UnityEngine): renderers, materials, shaders, textures and text meshes, as state (nothing is drawn).
// Stand-in only: `new Material(Shader)` with a null shader is fine; Shader.Find(name) makes (and caches) a shader of that name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material _material;
        public bool enabled = true;
        public int sortingLayerID, sortingOrder;

        public Material sharedMaterial { get => _material; set => _material = value; }

        // The first read gives this renderer its own copy of the shared material, as Unity does.
        public Material material
        {
            get
            {
                if (_material != null && _material._owner != this)
                    _material = new Material(_material) { name = _material.name + " (Instance)", _owner = this };
                return _material;
            }
            set => _material = value;
        }

        // World bounds of the mesh filter's mesh (a point at the position if there is none).
        public Bounds bounds
        {
            get
            {
                var f = GetComponent<MeshFilter>();
                var m = f != null ? f.sharedMesh : null;
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                Bounds b = m.bounds, r = default;
                var w = transform.localToWorldMatrix;
                for (int i = 0; i < 8; i++)
                {
                    var p = w.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z));
                    if (i == 0) r = new Bounds(p, Vector3.zero); else r.Encapsulate(p);
                }
                return r;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> _props = new Dictionary<string, object>();
        internal Renderer _owner;
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source._props) _props[p.Key] = p.Value;
        }

        T Get<T>(string name, T fallback) => _props.TryGetValue(name, out var v) ? (T)v : fallback;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Vector2 mainTextureOffset { get => Get("_MainTex.offset", Vector2.zero); set => _props["_MainTex.offset"] = value; }
        public Vector2 mainTextureScale { get => Get("_MainTex.scale", new Vector2(1, 1)); set => _props["_MainTex.scale"] = value; }
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetColor(string name, Color value) => _props[name] = value;
        public void SetFloat(string name, float value) => _props[name] = value;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, Matrix4x4> _matrices = new Dictionary<string, Matrix4x4>();
        Shader() { }

        public static Shader Find(string name)
        {
            if (!_shaders.TryGetValue(name, out var s) || s == null) _shaders[name] = s = new Shader { name = name };
            return s;
        }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => _matrices[name] = value;
        public static Matrix4x4 GetGlobalMatrix(string name) => _matrices.TryGetValue(name, out var m) ? m : default;
    }

    /// <summary>
    /// Texture and Texture2D hold nothing here, unlike Unity's, which carry a width, a height and
    /// pixel data.
    /// </summary>
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    /// <summary>
    /// Only the text and its colour are kept; Unity's TextMesh also has a font, size, anchor and
    /// alignment, which are absent here.
    /// </summary>
    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }
}
