// Stand-in for Unity's rendering, animation and immediate-GUI classes, plain: components and assets hold
// the values the game sets; nothing is drawn or animated. Camera projects points with a plain perspective.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Most types only store what they are given: Material keeps named floats and offsets, Mesh
    /// copies arrays on every get and set, and Camera's two projections invert each other through
    /// the transform, Screen size and viewport rect.
    /// </summary>
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public enum LightShadows { None, Hard, Soft }
    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    // ---- assets ----

    public class Shader : Object
    {
        /// <summary>
        /// Unity returns null for an unknown shader name and the same asset on each call; this stub
        /// always returns a new Shader with that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>Blank texture: size only; LoadImage keeps the bytes without decoding them.</summary>
    public class Texture2D : Texture
    {
        byte[] data;

        public Texture2D() : this(8, 8) { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>
        /// Always white here, whatever was loaded; LoadImage keeps width and height and returns
        /// true even for bytes that are not an image, where Unity resizes the texture or returns
        /// false, and EncodeToJPG returns the loaded bytes as they are.
        /// </summary>
        public Color GetPixel(int x, int y) { return Color.white; }
        public bool LoadImage(byte[] data) { this.data = data; return true; }
        public byte[] EncodeToJPG() { return data ?? new byte[0]; }
    }

    public class Sprite : Object { }
    public class Font : Object { }
    public class AnimationCurve { }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        /// <summary>
        /// Unity's Material has no constructor without a shader or material; here the shader stays
        /// null.
        /// </summary>
        public Material() { color = Color.white; }
        public Material(Material source)
        {
            name = source.name; color = source.color; mainTexture = source.mainTexture; shader = source.shader;
            floats = new Dictionary<string, float>(source.floats);
            offsets = new Dictionary<string, Vector2>(source.offsets);
        }

        public Color color { get; set; }
        public Texture mainTexture { get; set; }
        public Shader shader { get; set; }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }
        public void SetTextureOffset(string name, Vector2 value) { offsets[name] = value; }
        Vector2 GetTextureOffset(string name) { Vector2 v; return offsets.TryGetValue(name, out v) ? v : Vector2.zero; }
    }

    /// <summary>Mesh data arrays; getters return copies (empty when unset) as Unity does.</summary>
    public class Mesh : Object
    {
        Vector3[] v = new Vector3[0], n = new Vector3[0];
        Vector2[] t0 = new Vector2[0], t1 = new Vector2[0], t2 = new Vector2[0], t3 = new Vector2[0];
        Color[] c = new Color[0];
        int[] tri = new int[0];

        public Vector3[] vertices { get { return (Vector3[])v.Clone(); } set { v = Copy(value); } }
        public Vector3[] normals { get { return (Vector3[])n.Clone(); } set { n = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])t0.Clone(); } set { t0 = Copy(value); } }
        public Vector2[] uv2 { get { return (Vector2[])t1.Clone(); } set { t1 = Copy(value); } }
        public Vector2[] uv3 { get { return (Vector2[])t2.Clone(); } set { t2 = Copy(value); } }
        public Vector2[] uv4 { get { return (Vector2[])t3.Clone(); } set { t3 = Copy(value); } }
        public Color[] colors { get { return (Color[])c.Clone(); } set { c = Copy(value); } }
        public int[] triangles { get { return (int[])tri.Clone(); } set { tri = Copy(value); } }
        public int vertexCount { get { return v.Length; } }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        /// <summary>Appends the vertices and triangles of each mesh (matrices are not applied).</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            // Unity replaces this mesh's contents with the combined meshes; here the existing
            // vertices and triangles stay first, and normals, UVs and colours are neither merged
            // nor cleared.
            var verts = new List<Vector3>(v);
            var tris = new List<int>(tri);
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) continue;
                int start = verts.Count;
                verts.AddRange(ci.mesh.v);
                foreach (int i in ci.mesh.tri) tris.Add(start + i);
            }
            v = verts.ToArray();
            tri = tris.ToArray();
        }

        public void RecalculateBounds() { }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    // ---- components ----

    public class Renderer : Component
    {
        Material[] materials = new Material[1];
        bool instanced;

        public Material sharedMaterial
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { var m = materials.Length > 0 ? (Material[])materials.Clone() : new Material[1]; m[0] = value; materials = m; }
        }
        public Material[] sharedMaterials { get { return (Material[])materials.Clone(); } set { materials = (Material[])value.Clone(); } }

        /// <summary>The renderer's own copy of the shared material, made on first use (as Unity).</summary>
        public Material material
        {
            get
            {
                // Unity names the copy after the shared material with " (Instance)" added; here
                // the Material constructor copies the name unchanged.
                if (!instanced || sharedMaterial == null)
                    sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
                instanced = true;
                return sharedMaterial;
            }
            set { sharedMaterial = value; instanced = true; }
        }

        /// <summary>A box at the object's position sized by its world scale (there is no mesh to measure).</summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
        public bool receiveShadows { get; set; } = true;
        public bool useLightProbes { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>The shared mesh (a new empty one when none is set); not copied per object.</summary>
        public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public class ParticleSystem : Component
    {
        public Color startColor { get; set; } = Color.white;
        public float startLifetime { get; set; } = 5f;
        public void Emit(int count) { }
        public void Play() { }
        public void Stop() { }
        public void Clear() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
        public float shadowBias { get; set; } = 0.05f;
        public float shadowStrength { get; set; } = 1f;
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
    }

    public class AnimationState
    {
        public float normalizedTime { get; set; }
        public float speed { get; set; } = 1f;
    }

    /// <summary>Clips are states by name, made on first use; nothing advances them.</summary>
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get { AnimationState s; if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState(); return s; }
        }
        public bool Play() { return true; }
        public void Stop() { }
    }

    /// <summary>Perspective camera at its transform (looking along +z), viewport rect over Screen.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        /// <summary>
        /// Unity's Camera also has an orthographic switch; this stub has none, so orthographicSize
        /// is stored but both projections are always perspective.
        /// </summary>
        public float orthographicSize { get; set; } = 5f;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        float PixelWidth { get { return rect.width * Screen.width; } }
        float PixelHeight { get { return rect.height * Screen.height; } }
        float TanHalf { get { return Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformPoint(position);
            float z = Mathf.Abs(p.z) < 1e-6f ? 1e-6f : p.z;
            float h = z * TanHalf, w = h * PixelWidth / PixelHeight;
            return new Vector3(rect.x * Screen.width + (p.x / w + 1) * 0.5f * PixelWidth,
                               rect.y * Screen.height + (p.y / h + 1) * 0.5f * PixelHeight, p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = position.z * TanHalf, w = h * PixelWidth / PixelHeight;
            float nx = (position.x - rect.x * Screen.width) / PixelWidth * 2 - 1;
            float ny = (position.y - rect.y * Screen.height) / PixelHeight * 2 - 1;
            return transform.position + transform.rotation * new Vector3(nx * w, ny * h, position.z);
        }
    }

    // ---- global settings ----

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static Color fogColor { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Material skybox { get; set; }
        public static bool fog { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    public static class QualitySettings
    {
        static int level;
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { level = index; }
    }

    // ---- editor drawing and immediate GUI: accepted, nothing drawn ----

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Ray r) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        public static void Label(Rect position, string text) { }
    }
}
