// Stand-in for UnityEngine's renderers, materials and meshes: Renderer, MeshRenderer, LineRenderer, TrailRenderer,
// Material, Shader, Mesh, MeshFilter. They keep what is set; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Materials keep property values in per-type dictionaries, and copying a material copies those
    /// dictionaries. Renderers and mesh filters hand out private copies of their shared material or
    /// mesh on first read and return copied arrays, so editing a returned array changes nothing
    /// until it is assigned back.
    /// </summary>
    public class Shader : Object
    {
    }

    // Property values are kept per name; a texture's offset and scale are kept as name + "_ST" (scale xy, offset zw).
    public class Material : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, int> ints = new Dictionary<string, int>();
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
            // A new material here holds only _Color (white) and the _MainTex scale and offset; any
            // other name reads as zero or default, whereas Unity's material takes its properties
            // and their defaults from the shader.
            colors["_Color"] = Color.white;
            vectors["_MainTex_ST"] = new Vector4(1f, 1f, 0f, 0f);
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            ints = new Dictionary<string, int>(source.ints);
            colors = new Dictionary<string, Color>(source.colors);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) => colors.TryGetValue(name, out Color v) ? v : default;
        public void SetVector(string name, Vector4 value) { vectors[name] = value; }
        public Vector4 GetVector(string name) => vectors.TryGetValue(name, out Vector4 v) ? v : default;

        Vector4 ScaleOffset(string name) => vectors.TryGetValue(name + "_ST", out Vector4 st) ? st : new Vector4(1f, 1f, 0f, 0f);

        public Vector2 GetTextureOffset(string name) { Vector4 st = ScaleOffset(name); return new Vector2(st.z, st.w); }
        public Vector2 GetTextureScale(string name) { Vector4 st = ScaleOffset(name); return new Vector2(st.x, st.y); }

        public void SetTextureOffset(string name, Vector2 value)
        {
            Vector4 st = ScaleOffset(name);
            vectors[name + "_ST"] = new Vector4(st.x, st.y, value.x, value.y);
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            Vector4 st = ScaleOffset(name);
            vectors[name + "_ST"] = new Vector4(value.x, value.y, st.z, st.w);
        }
    }

    // Reading material/materials gives this renderer its own copies of its shared materials the first time,
    // as Unity does; a renderer without any material gets a new one.
    public class Renderer : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        [SerializeField] internal Material[] m_Materials = new Material[0];
        [NonSerialized] bool instanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        // Nothing is drawn: a renderer counts as seen while it is enabled on an active object.
        public bool isVisible => m_Enabled && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material material
        {
            get { return materials[0]; }
            set
            {
                sharedMaterial = value;
                instanced = true;
            }
        }

        public Material[] materials
        {
            get
            {
                if (m_Materials.Length == 0) m_Materials = new[] { new Material((Shader)null) { name = "Default-Material" } };
                if (!instanced)
                {
                    for (int i = 0; i < m_Materials.Length; i++)
                    {
                        if (m_Materials[i] == null) continue;
                        m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                    }
                    instanced = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set
            {
                m_Materials = (Material[])value.Clone();
                instanced = true;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, value); }
        }

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public Vector3 GetPosition(int index) => m_Positions[index];
    }

    // Trail points come from movement over rendered frames, which the stand-in does not keep; Clear has nothing to drop.
    public class TrailRenderer : Renderer
    {
        public void Clear() { }
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Color[] m_Colors = new Color[0];
        int[] m_Triangles = new int[0];

        public Mesh() { name = ""; }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
        /// <summary>
        /// Any length is kept here, while Unity refuses a colors array whose length differs from
        /// the vertex count and logs an error.
        /// </summary>
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = (Color[])value.Clone(); } }

        internal Mesh Copy() =>
            new Mesh
            {
                name = name + " Instance", m_Vertices = m_Vertices, m_Normals = m_Normals, m_Colors = m_Colors,
                m_Triangles = m_Triangles
            };
    }

    // Reading mesh gives this filter its own copy of its shared mesh the first time (a new empty mesh when it has none).
    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        [NonSerialized] bool instanced;

        public Mesh mesh
        {
            get
            {
                if (!instanced)
                {
                    m_Mesh = m_Mesh != null ? m_Mesh.Copy() : new Mesh();
                    instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; instanced = true; }
        }
    }
}
