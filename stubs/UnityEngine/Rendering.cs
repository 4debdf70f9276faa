// Stand-in for the game engine (UnityEngine): rendering assets and components as plain state (no renderer). The engine is a host and is not rebuilt.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        // Every shader name resolves: the one instance per name stands for the compiled shader.
        public static Shader Find(string name)
        {
            Shader s;
            if (!s_shaders.TryGetValue(name, out s)) s_shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!s_ids.TryGetValue(name, out id)) s_ids[name] = id = s_ids.Count + 1;
            return id;
        }
    }

    // Properties are kept by id (Shader.PropertyToID of the name) as the values last set.
    public class Material : Object
    {
        Dictionary<int, object> _props = new Dictionary<int, object>();
        HashSet<string> _keywords = new HashSet<string>();
        internal Renderer owner;

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            _props = new Dictionary<int, object>(source._props);
            _keywords = new HashSet<string>(source._keywords);
        }

        T Get<T>(int id, T fallback)
        {
            object v;
            return _props.TryGetValue(id, out v) && v is T ? (T)v : fallback;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return Get<Texture>(Shader.PropertyToID("_MainTex"), null); } set { _props[Shader.PropertyToID("_MainTex")] = value; } }
        public Vector2 mainTextureScale { get { return Get(Shader.PropertyToID("_MainTex_Scale"), Vector2.one); } set { SetTextureScale("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return Get(Shader.PropertyToID("_MainTex_Offset"), Vector2.zero); } set { SetTextureOffset("_MainTex", value); } }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { _props[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return Get(nameID, Color.white); }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { _props[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { _props[nameID] = value; }
        public Vector4 GetVector(string name) { return Get(Shader.PropertyToID(name), Vector4.zero); }
        public void SetTextureScale(string name, Vector2 value) { _props[Shader.PropertyToID(name + "_Scale")] = value; }
        public void SetTextureOffset(string name, Vector2 value) { _props[Shader.PropertyToID(name + "_Offset")] = value; }
        public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect rect { get; internal set; }
    }

    public class Mesh : Object
    {
        List<int[]> _subMeshes = new List<int[]> { new int[0] };

        public int subMeshCount
        {
            get { return _subMeshes.Count; }
            set
            {
                var copy = new List<int[]>(_subMeshes);
                while (copy.Count < value) copy.Add(new int[0]);
                if (copy.Count > value) copy.RemoveRange(value, copy.Count - value);
                _subMeshes = copy;
            }
        }

        public int[] GetTriangles(int submesh) { return (int[])_subMeshes[submesh].Clone(); }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            var copy = new List<int[]>(_subMeshes);
            copy[submesh] = triangles.ToArray();
            _subMeshes = copy;
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        bool _meshIsInstance;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; _meshIsInstance = false; } }

        // The first read makes the filter's own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && !_meshIsInstance)
                {
                    m_Mesh = Instantiate(m_Mesh);
                    _meshIsInstance = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; _meshIsInstance = true; }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];
        bool _enabled = true;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public bool receiveShadows { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                else m_Materials = (Material[])m_Materials.Clone();
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        Material Instance(int i)
        {
            var m = m_Materials[i];
            if (m == null || m.owner == this) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            copy.owner = this;
            m_Materials = (Material[])m_Materials.Clone();
            m_Materials[i] = copy;
            return copy;
        }

        // Reading material(s) gives this renderer its own copies, as the engine does.
        public Material material
        {
            get { return m_Materials.Length > 0 ? Instance(0) : null; }
            set { sharedMaterial = value; if (value != null) value.owner = this; }
        }

        public Material[] materials
        {
            get
            {
                for (var i = 0; i < m_Materials.Length; i++) Instance(i);
                return (Material[])m_Materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                foreach (var m in m_Materials) if (m != null) m.owner = this;
            }
        }

        // World-space box of the unit cube the mesh stands for, placed by the transform.
        public Bounds bounds { get { return Physics.WorldBox(transform, Vector3.zero, Vector3.one); } }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer { public Color color { get; set; } = Color.white; }

    public enum LightType { Spot = 0, Point = 2 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float spotAngle { get; set; } = 30f;
        public float bounceIntensity { get; set; } = 1f;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public Color color { get; set; } = Color.white;
    }

    public class Font : Object { }

    public class TextMesh : Component { }

    public class ParticleSystem : Component { }

    public static class RenderSettings
    {
        static RenderSettings() { EngineHost.Resetting += () => skybox = null; }
        public static Material skybox { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class Handheld
    {
        public static void Vibrate() { }
    }

    public static class SystemInfo
    {
        public static int processorCount { get { return Environment.ProcessorCount; } }
    }

    public static class QualitySettings
    {
        static QualitySettings() { EngineHost.Resetting += () => masterTextureLimit = 0; }
        public static int masterTextureLimit { get; set; }
    }

    // Java bridge: not Android here, so the objects answer with defaults and new bridge objects.
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }

        static T Answer<T>()
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject("java.lang.Object");
            return default(T);
        }

        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return Answer<T>(); }
        public T Get<T>(string fieldName) { return Answer<T>(); }
        public T GetStatic<T>(string fieldName) { return Answer<T>(); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
