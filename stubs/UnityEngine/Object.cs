// Stand-in for the game engine (UnityEngine): the object model (Object, Instantiate, Destroy, Find). The engine is a host and is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId;
        // Every live object, in creation order (FindObjectsOfTypeAll, FindObjectOfType).
        internal static readonly Dictionary<int, Object> all = new Dictionary<int, Object>();
        static Object() { EngineAssemblies.Register(); }
        internal int id;
        internal bool destroyed;
        string m_name = "";
        public HideFlags hideFlags;

        public Object()
        {
            id = ++nextId;
            all[id] = this;
        }

        public virtual string name
        {
            get { return this is Component && ((Component)this).gameObject != null ? ((Component)this).gameObject.name : m_name; }
            set { if (this is Component && ((Component)this).gameObject != null) ((Component)this).gameObject.name = value; else m_name = value; }
        }
        public int GetInstanceID() { return id; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o)
        {
            if (o == null) return destroyed;
            return o is Object && this == (Object)o;
        }
        public override int GetHashCode() { return id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) { return Clone(original, null, false, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, null, false, t => { t.position = position; t.rotation = rotation; });
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Clone(original, parent, true, t => { t.position = position; t.rotation = rotation; });
        }
        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Clone(original, parent, instantiateInWorldSpace, null);
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays, null);
        }

        static Object Clone(Object original, Transform parent, bool worldStays, Action<Transform> place)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (srcGo == null)
            {
                var copy = (Object)original.MemberwiseCloneInternal();
                CopyCollections(copy);
                copy.id = ++nextId;
                copy.destroyed = false;
                all[copy.id] = copy;
                copy.m_name = original.m_name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = CopyHierarchy(srcGo, map);
            foreach (var pair in map)
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopyFields((Component)pair.Key, (Component)pair.Value, map);
            root.name = srcGo.name + "(Clone)";
            Transform rt = root.transform, st = srcGo.transform;
            if (parent != null)
            {
                if (worldStays)
                {
                    // Keep the original's world placement.
                    rt.SetParentRaw(parent);
                    rt.position = st.position; rt.rotation = st.rotation;
                }
                else rt.SetParentRaw(parent);
            }
            if (place != null) place(rt);
            EngineHost.ActivateTree(root);
            return map[original];
        }

        internal object MemberwiseCloneInternal() { return MemberwiseClone(); }

        static GameObject CopyHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            go.m_activeSelf = src.m_activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            Transform s = src.transform;
            if (s is RectTransform && !(go.transform is RectTransform)) go.ReplaceTransform(typeof(RectTransform));
            Transform t = go.transform;
            t.CopyLocalFrom(s);
            map[s] = t;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)CreateComponentInstance(c.GetType());
                nc.m_go = go;
                go.components.Add(nc);
                if (nc is Behaviour) ((Behaviour)nc).m_enabled = ((Behaviour)c).m_enabled;
                map[c] = nc;
            }
            foreach (var child in s.m_children)
            {
                var cgo = CopyHierarchy(child.gameObject, map);
                cgo.transform.SetParentRaw(t);
                cgo.transform.CopyLocalFrom(child);
            }
            return go;
        }

        internal static object CreateComponentInstance(Type t)
        {
            return Activator.CreateInstance(t, true);
        }

        // Serialized state: public fields and [SerializeField] ones of the types the engine serializes; for the engine's
        // own stand-in types every field, with collections copied.
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            bool engineType = src.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engineLevel = engineType || t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized) continue;
                    if (!engineLevel && (f.IsInitOnly || !Serializable(f.FieldType) ||
                        (!f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), true).Length == 0))) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                }
            }
        }

        // The engine's serializer leaves no serialized field of a new script null: arrays and lists start empty,
        // strings blank, plain [Serializable] classes as new instances.
        internal static void InitSerializedFields(object o, int depth = 0)
        {
            if (depth > 7) return;
            for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                if (t.Assembly == typeof(Object).Assembly) break;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.GetValue(o) != null || !Serializable(f.FieldType)) continue;
                    if (!f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), true).Length == 0) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(o, "");
                    else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType) f.SetValue(o, Activator.CreateInstance(ft));
                    else if (!typeof(Object).IsAssignableFrom(ft) && !ft.IsValueType && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        var n = Activator.CreateInstance(ft);
                        InitSerializedFields(n, depth + 1);
                        f.SetValue(o, n);
                    }
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            if (typeof(Events.UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
            return (t.Namespace == null || !t.Namespace.StartsWith("System")) && !t.IsInterface && !t.IsAbstract
                && t.GetCustomAttributes(typeof(SerializableAttribute), false).Length > 0;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            var o = v as Object;
            if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType || depth > 8 || v is Delegate) return v;
            // Listeners added at run time are not part of a copy.
            if (v is Events.UnityEventBase) return Activator.CreateInstance(t, true);
            if (v is Array)
            {
                var a = (Array)v;
                if (a.Rank != 1) return a.Clone();
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)v;
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in l) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(Dictionary<,>) || t.GetGenericTypeDefinition() == typeof(HashSet<>)))
                return Activator.CreateInstance(t, v);
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return v;
            if (t.GetCustomAttributes(typeof(SerializableAttribute), false).Length > 0 && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var n = Activator.CreateInstance(t);
                for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
                    foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsNotSerialized) f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
                return n;
            }
            return v;
        }

        // A copy of a plain asset (material, mesh, texture...): its own collections, the rest shared.
        static void CopyCollections(Object copy)
        {
            for (Type t = copy.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(copy);
                    if (v is Array || v is IList || v is IDictionary) f.SetValue(copy, CopyValue(v, new Dictionary<Object, Object>(), 0));
                }
        }

        // ---- Destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineHost.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            EngineHost.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        // ---- Find ----
        internal static List<Object> Snapshot()
        {
            return new List<Object>(all.Values);
        }
        public static Object FindObjectOfType(Type type)
        {
            foreach (var o in all.Values)
                if (type.IsInstanceOfType(o) && InScene(o)) return o;
            return null;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var r = new List<Object>();
            foreach (var o in all.Values)
                if (type.IsInstanceOfType(o) && InScene(o)) r.Add(o);
            return r.ToArray();
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var r = new List<T>();
            foreach (var o in all.Values)
                if (o is T && InScene(o)) r.Add((T)o);
            return r.ToArray();
        }
        // Scene objects of active game objects (disabled components included, as the engine does).
        static bool InScene(Object o)
        {
            if (o.destroyed) return false;
            var go = o as GameObject;
            if (go != null) return !go.isAsset && go.activeInHierarchy;
            var c = o as Component;
            if (c != null) return c.gameObject != null && !c.gameObject.isAsset && c.gameObject.activeInHierarchy;
            return true;
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) { return CreateInstance(type, null); }
        // A loaded asset gets its serialized fields (fill) before Awake and OnEnable, as the engine loads it.
        internal static ScriptableObject CreateInstance(Type type, Action<ScriptableObject> fill)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            InitSerializedFields(so);
            if (fill != null) fill(so);
            EngineHost.CallMessage(so, "Awake");
            EngineHost.CallMessage(so, "OnEnable");
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }
}
