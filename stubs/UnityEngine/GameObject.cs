// Stand-in for the game engine (UnityEngine): GameObject, Component, Behaviour. The engine is a host and is not rebuilt.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Only three shapes are named, with Unity's numbering; Unity also defines Capsule, Cylinder
    /// and Cube.
    /// </summary>
    public enum PrimitiveType { Sphere = 0, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        // Set while the Resources stand-in builds prefab assets: such objects live outside the scene (no lifecycle, not found).
        internal static bool creatingAssets;
        internal readonly List<Component> components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool isAsset;
        internal bool dontDestroyOnLoad;
        Transform m_transform;
        /// <summary>
        /// Any string is accepted here, whereas Unity throws when a tag that is not defined in the
        /// project is assigned.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// A plain field with no range check, unlike Unity, which rejects layers outside 0 to 31.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            isAsset = creatingAssets;
            m_transform = new Transform();
            m_transform.m_go = this;
            components.Add(m_transform);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get { return m_activeSelf && !destroyed && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy); }
        }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool before = activeInHierarchy;
            m_activeSelf = value;
            bool after = activeInHierarchy;
            if (isAsset || before == after) return;
            if (after) EngineHost.ActivateTree(this);
            else EngineHost.DeactivateTree(this);
        }

        internal void ReplaceTransform(Type rectType)
        {
            var old = m_transform;
            var nt = (Transform)CreateComponentInstance(rectType);
            nt.m_go = this;
            nt.m_parent = old.m_parent;
            nt.CopyLocalFrom(old);
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = nt;
            nt.m_children.AddRange(old.m_children);
            foreach (var c in nt.m_children) c.m_parent = nt;
            old.m_children.Clear();
            components[components.IndexOf(old)] = nt;
            m_transform = nt;
            old.destroyed = true;
            all.Remove(old.id);
        }

        // ---- components ----
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type != m_transform.GetType()) ReplaceTransform(type);
                return m_transform;
            }
            // Only the first two required types are honoured, though Unity's attribute also
            // carries a third; DisallowMultipleComponent is not checked either, so duplicates are
            // added where Unity refuses them.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = (Component)CreateComponentInstance(type);
            c.m_go = this;
            if (c is MonoBehaviour) InitSerializedFields(c);
            components.Add(c);
            if (!isAsset && activeInHierarchy) EngineHost.ActivateComponent(c);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        static bool Alive(Component c) { return !c.destroyed; }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (Alive(c) && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>()
        {
            foreach (var c in components) if (Alive(c) && c is T) return (T)(object)c;
            return default(T);
        }
        public Component GetComponent(string type)
        {
            foreach (var c in components) if (Alive(c) && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }
        public Component[] GetComponents(Type type)
        {
            var r = new List<Component>();
            foreach (var c in components) if (Alive(c) && type.IsInstanceOfType(c)) r.Add(c);
            return r.ToArray();
        }
        public T[] GetComponents<T>()
        {
            var r = new List<T>();
            GetComponents(r);
            return r.ToArray();
        }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in components) if (Alive(c) && c is T) results.Add((T)(object)c);
        }

        void Collect<T>(List<T> r, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in components)
                if (Alive(c) && c is T) { r.Add((T)(object)c); if (firstOnly) return; }
            foreach (var ch in m_transform.m_children)
            {
                if (firstOnly && r.Count > 0) return;
                ch.gameObject.Collect(r, includeInactive, firstOnly);
            }
        }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var r = new List<T>();
            Collect(r, includeInactive, true);
            return r.Count > 0 ? r[0] : default(T);
        }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (var c in GetComponentsInChildren<Component>(includeInactive)) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var r = new List<T>();
            Collect(r, includeInactive, false);
            return r.ToArray();
        }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(result, includeInactive, false);
        }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var r = new List<Component>();
            foreach (var c in GetComponentsInChildren<Component>(includeInactive)) if (type.IsInstanceOfType(c)) r.Add(c);
            return r.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }
        public Component GetComponentInParent(Type type)
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                var c = t.gameObject.GetComponent(type);
                if (c != null && t.gameObject.activeInHierarchy) return c;
            }
            return null;
        }
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // No vertices are set on this mesh, unlike Unity's built-in primitive meshes, which
            // carry real geometry.
            var mesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Quad || type == PrimitiveType.Plane) go.AddComponent<MeshCollider>().sharedMesh = mesh;
            else go.AddComponent<BoxCollider>();
            return go;
        }

        // ---- find ----
        internal static List<GameObject> SceneObjects()
        {
            var r = new List<GameObject>();
            foreach (var o in all.Values)
            {
                var go = o as GameObject;
                if (go != null && !go.destroyed && !go.isAsset) r.Add(go);
            }
            return r;
        }
        public static GameObject Find(string name)
        {
            if (name.IndexOf('/') >= 0)
            {
                bool rooted = name.StartsWith("/");
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = path.Substring(0, slash), rest = path.Substring(slash + 1);
                foreach (var go in SceneObjects())
                {
                    if (go.name != first || !go.activeInHierarchy || (rooted && go.transform.parent != null)) continue;
                    var t = go.transform.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var go in SceneObjects()) if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_go;
        public GameObject gameObject { get { return m_go; } }
        public Transform transform { get { return m_go == null ? null : m_go.transform; } }
        public string tag { get { return m_go.tag; } set { m_go.tag = value; } }

        public Component GetComponent(Type type) { return m_go.GetComponent(type); }
        public T GetComponent<T>() { return m_go.GetComponent<T>(); }
        public Component GetComponent(string type) { return m_go.GetComponent(type); }
        public Component[] GetComponents(Type type) { return m_go.GetComponents(type); }
        public T[] GetComponents<T>() { return m_go.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { m_go.GetComponents(results); }
        public T GetComponentInChildren<T>() { return m_go.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_go.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type) { return m_go.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return m_go.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_go.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { m_go.GetComponentsInChildren(includeInactive, result); }
        public Component[] GetComponentsInChildren(Type type) { return m_go.GetComponentsInChildren(type); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return m_go.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return m_go.GetComponentInParent<T>(); }
        public Component GetComponentInParent(Type type) { return m_go.GetComponentInParent(type); }

    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (m_go == null || m_go.isAsset || !m_go.activeInHierarchy || destroyed) return;
                if (value) EngineHost.ActivateComponent(this);
                else EngineHost.DeactivateComponent(this);
            }
        }
        public bool isActiveAndEnabled { get { return m_enabled && m_go != null && m_go.activeInHierarchy; } }
    }
}
