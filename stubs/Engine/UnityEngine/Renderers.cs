// Stand-in for Unity's renderers, meshes and materials: components and assets that keep what is set on them; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly HashSet<string> keywords = new HashSet<string>();

        /// <summary>
        /// Unity has no parameterless Material constructor; a material is made from a shader or
        /// from another material.
        /// </summary>
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            renderQueue = source.renderQueue;
            colors = new Dictionary<string, Color>(source.colors);
            ints = new Dictionary<string, int>(source.ints);
            textures = new Dictionary<string, Texture>(source.textures);
            keywords = new HashSet<string>(source.keywords);
        }

        public int renderQueue { get; set; } = -1;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : Color.white; }
        public void SetInt(string name, int value) { ints[name] = value; }
        public int GetInt(string name) { return ints.TryGetValue(name, out int v) ? v : 0; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture t) ? t : null; }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
    }

    public class Renderer : Component
    {
        Material shared, instance;
        int instanceOwner;   // instance id of the renderer that made the copy: a clone made by Instantiate makes its own

        public int sortingOrder { get; set; }
        public Material sharedMaterial { get => shared; set => shared = value; }
        // As in Unity, reading material gives this renderer its own copy of the material it was given.
        public Material material
        {
            get
            {
                if (instance == null || instanceOwner != GetInstanceID())
                {
                    Material source = instance ?? shared;
                    shared = source;
                    instance = source != null ? new Material(source) { name = source.name + " (Instance)" } : new Material();
                    instanceOwner = GetInstanceID();
                }
                return instance;
            }
            set { shared = instance = value; instanceOwner = GetInstanceID(); }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Mesh : Object
    {
        /// <summary>
        /// Unity's mesh array getters return a fresh copy, so writing into mesh.vertices[i] leaves
        /// the mesh unchanged. Here the write changes the mesh, and also every Copy of it, which
        /// shares these arrays.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int vertexCount { get { return vertices.Length; } }

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
            uv = new Vector2[0];
            colors = new Color[0];
        }

        internal Mesh Copy() { return new Mesh { name = name, vertices = vertices, triangles = triangles, uv = uv, colors = colors }; }
    }

    public class MeshFilter : Component
    {
        Mesh current;
        int meshOwner;   // as Renderer.material: a clone made by Instantiate gets its own copy of the mesh on first use
        public Mesh mesh
        {
            get
            {
                if (current == null) current = new Mesh();
                else if (meshOwner != GetInstanceID()) current = current.Copy();
                meshOwner = GetInstanceID();
                return current;
            }
            set { current = value; meshOwner = GetInstanceID(); }
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    // Animation state machines are not run; the component only exists.
    public class Animator : Behaviour { }

    // Colour gradient asset type (no keys are used by the app).
    public class Gradient { }
}
