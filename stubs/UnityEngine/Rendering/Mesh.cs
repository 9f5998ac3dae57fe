// Stand-in for Unity's engine API (UnityEngine): meshes as data (vertices, triangles, normals, vertex colours, bounds),
// MeshFilter, CombineInstance and StaticBatchingUtility.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object
    {
        internal Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        internal int[] _triangles = new int[0];
        internal Color32[] _colors = new Color32[0];
        internal MeshFilter _owner;

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        // Like Unity, the arrays are copied both ways; setting vertices or triangles recalculates the bounds.
        public Vector3[] vertices { get => Copy(_vertices); set { _vertices = Copy(value); RecalculateBounds(); } }
        public int[] triangles { get => Copy(_triangles); set { _triangles = Copy(value); RecalculateBounds(); } }
        public Vector3[] normals { get => Copy(_normals); set => _normals = Copy(value); }
        public Color32[] colors32 { get => Copy(_colors); set => _colors = Copy(value); }
        public Color[] colors
        {
            get => Array.ConvertAll(_colors, c => (Color)c);
            set => _colors = value == null ? new Color32[0] : Array.ConvertAll(value, c => (Color32)c);
        }
        public int vertexCount => _vertices.Length;
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            Vector3 lo = _vertices[0], hi = lo;
            foreach (var v in _vertices)
            {
                lo = Vector3.Min(lo, v);
                hi = Vector3.Max(hi, v);
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        // Appends every instance's mesh, moved by its matrix, into this one; a channel some meshes lack is padded.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var parts = combine.Where(c => c.mesh != null).ToArray();
            var tris = new List<int>();
            int offset = 0;
            foreach (var c in parts)
            {
                tris.AddRange(c.mesh._triangles.Select(t => t + offset));
                offset += c.mesh._vertices.Length;
            }
            T[] Cat<T>(Func<Mesh, T[]> get, Func<T, Matrix4x4, T> map, T pad) =>
                parts.Any(c => get(c.mesh).Length > 0)
                    ? parts.SelectMany(c => Enumerable.Range(0, c.mesh._vertices.Length).Select(i => i < get(c.mesh).Length ? map(get(c.mesh)[i], useMatrices ? c.transform : Matrix4x4.identity) : pad)).ToArray()
                    : new T[0];
            _vertices = Cat(m => m._vertices, (v, m) => m.MultiplyPoint3x4(v), Vector3.zero);
            _normals = Cat(m => m._normals, (v, m) => m.MultiplyVector(v).normalized, Vector3.zero);
            _colors = Cat(m => m._colors, (v, m) => v, new Color32(255, 255, 255, 255));
            _triangles = tris.ToArray();
            RecalculateBounds();
        }

        internal Mesh Copy() => new Mesh
        {
            name = name + " Instance", _vertices = Copy(_vertices), _normals = Copy(_normals), _triangles = Copy(_triangles),
            _colors = Copy(_colors), bounds = bounds
        };
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh _mesh;

        public Mesh sharedMesh { get => _mesh; set => _mesh = value; }

        // The first read gives this filter its own copy of the shared mesh (or a new empty one), as Unity does.
        public Mesh mesh
        {
            get
            {
                if (_mesh == null || _mesh._owner != this) { _mesh = _mesh == null ? new Mesh() : _mesh.Copy(); _mesh._owner = this; }
                return _mesh;
            }
            set => _mesh = value;
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public static class StaticBatchingUtility
    {
        // Static batching only merges draw calls; with nothing drawn there is nothing to do.
        public static void Combine(GameObject staticBatchRoot) { }
    }
}
