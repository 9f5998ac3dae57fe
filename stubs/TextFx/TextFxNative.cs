// Stand-in for Boomlagoon TextFx (TextFx): TextFxNative keeps its text (for the host to print) and rebuilds its mesh,
// one quad per character in m_textColour, shown through the MeshFilter beside it. There are no text animations.
using UnityEngine;

namespace TextFx
{
    public class TextFxAnimationManager
    {
        public object m_master_animations;
    }

    public class TextFxNative : MonoBehaviour
    {
        public Color m_textColour = Color.white;
        [SerializeField] private string m_text = "";
        private TextFxAnimationManager _animationManager;
        private Mesh _mesh;
        private static readonly int[] Quad = { 0, 2, 1, 1, 2, 3 }; // the two triangles of a character's quad

        public TextFxAnimationManager AnimationManager => _animationManager ?? (_animationManager = new TextFxAnimationManager());

        public Mesh MMesh
        {
            get
            {
                if (_mesh == null)
                {
                    _mesh = new Mesh();
                    var filter = GetComponent<MeshFilter>();
                    if (filter != null) filter.sharedMesh = _mesh;
                }
                return _mesh;
            }
        }

        public string Text
        {
            get => m_text;
            set
            {
                m_text = value ?? "";
                int n = m_text.Length;
                var vertices = new Vector3[n * 4];
                var colors = new Color[n * 4];
                var triangles = new int[n * 6];
                for (int i = 0; i < n; i++)
                {
                    for (int v = 0; v < 4; v++)
                    {
                        vertices[i * 4 + v] = new Vector3(i + v % 2, v / 2, 0);
                        colors[i * 4 + v] = m_textColour;
                    }
                    for (int t = 0; t < 6; t++) triangles[i * 6 + t] = i * 4 + Quad[t];
                }
                var mesh = MMesh;
                mesh.triangles = new int[0];
                mesh.vertices = vertices;
                mesh.colors = colors;
                mesh.triangles = triangles;
            }
        }
    }
}
