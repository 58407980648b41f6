// Stand-in for Unity's engine (not Unity's code): Object with fake null, GameObject, components,
// messages (Awake/Update/LateUpdate/OnGUI/OnDestroy), Instantiate, Destroy and object lookups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None, HideAndDontSave }

    public class Object
    {
        static int s_ids;
        readonly int _id = ++s_ids;
        string _name = string.Empty;
        internal bool _dead;

        public string name
        {
            get => this is Component c && c._go is object ? c._go._name : _name;
            set { if (this is Component c && c._go is object) c._go._name = value; else _name = value ?? string.Empty; }
        }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => _id;

        static bool Null(Object o) => o is null || o._dead;
        public static bool operator ==(Object a, Object b) => Null(a) || Null(b) ? Null(a) && Null(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o) || (o is null && _dead);
        public override int GetHashCode() => _id;

        // ---- messages, found by name (private too) through the type hierarchy, cached per type
        internal const int Awake = 0, Update = 1, LateUpdate = 2, OnGUI = 3, OnDestroy = 4;
        static readonly string[] Names = { "Awake", "Update", "LateUpdate", "OnGUI", "OnDestroy" };
        static readonly Dictionary<Type, MethodInfo[]> s_messages = new Dictionary<Type, MethodInfo[]>();

        internal static void Send(Component c, int msg)
        {
            if (!(c is MonoBehaviour) || c._dead || c._go is null || c._go._asset) return;
            if (!s_messages.TryGetValue(c.GetType(), out var ms))
            {
                s_messages[c.GetType()] = ms = new MethodInfo[Names.Length];
                for (int i = 0; i < Names.Length; i++)
                    for (var t = c.GetType(); t != typeof(MonoBehaviour) && ms[i] == null; t = t.BaseType)
                        ms[i] = t.GetMethod(Names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                            | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            if (ms[msg] == null) return;
            // Exceptions go to standard error rather than Unity's console log, and the caller
            // carries on, as it does in Unity.
            try { ms[msg].Invoke(c, null); }
            catch (Exception e) { Console.Error.WriteLine(c.GetType().Name + "." + Names[msg] + ": " + ((e as TargetInvocationException)?.InnerException ?? e)); }
        }

        // ---- Destroy: at once; OnDestroy runs on the behaviours of a scene object, then it equals null
        public static void Destroy(Object o)
        {
            if (o is null || o._dead) return;
            if (o is GameObject go)
            {
                var tree = go.Tree();
                foreach (var g in tree) foreach (var c in g._comps.ToArray()) Send(c, OnDestroy);
                go.SetParent(null);
                foreach (var g in tree)
                {
                    g._dead = true;
                    foreach (var c in g._comps) c._dead = true;
                    GameObject.All.Remove(g);
                }
            }
            else if (o is Component c)
            {
                // Unity logs an error when asked to destroy a Transform, but this stub returns
                // silently.
                if (c is Transform) return;
                Send(c, OnDestroy);
                c._go?._comps.Remove(c);
                c._dead = true;
            }
            else o._dead = true;
        }

        // ---- Instantiate: copies the hierarchy into the scene, remaps references inside it, then Awake
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var src = original as GameObject ?? (original as Component)?._go;
            if (Null(src)) throw new ArgumentException("Instantiate: the original is null or not a GameObject/Component");
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(src, map);
            copy.name = src.name + "(Clone)";
            // Every instance field is copied, including private and non-serialized ones, and
            // reference objects other than arrays and List<T> are shared with the original, while
            // Unity copies only serialized fields and gives the rest default values.
            foreach (var kv in map)
                if (kv.Key is Component)
                    for (var t = kv.Key.GetType(); t != typeof(Component); t = t.BaseType)
                        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            f.SetValue(kv.Value, Remap(f.GetValue(kv.Key), map));
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var g in copy.Tree()) foreach (var c in g._comps.ToArray()) Send(c, Awake);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src._name) { layer = src.layer, hideFlags = src.hideFlags };
            map[src] = g;
            map[src.transform] = g.transform;
            foreach (var c in src._comps)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n._go = g;
                n.hideFlags = c.hideFlags;
                g._comps.Add(n);
                map[c] = n;
            }
            foreach (var k in src._children) CloneTree(k, map).SetParent(g);
            return g;
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a)
            {
                var n = (Array)a.Clone();
                if (a.Rank == 1 && !a.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < n.Length; i++) n.SetValue(Remap(a.GetValue(i), map), i);
                return n;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) n.Add(Remap(e, map));
                return n;
            }
            return v;
        }

        // ---- lookups: scene objects only, or scene and assets
        public static T[] FindObjectsOfType<T>() where T : Object => Find<T>(false);

        /// <summary>
        /// Only GameObjects and components are searched, so Resources.FindObjectsOfTypeAll finds no
        /// materials or textures here, unlike Unity, which also lists loaded assets of other Object
        /// types.
        /// </summary>
        internal static T[] Find<T>(bool assets) where T : Object
        {
            var found = new List<T>();
            foreach (var g in GameObject.All)
            {
                if (g._dead || (g._asset && !assets)) continue;
                if (g is T t) found.Add(t);
                foreach (var c in g._comps) if (c is T ct) found.Add(ct);
            }
            return found.ToArray();
        }
    }

    public sealed class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Find<T>(true);
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> _comps = new List<Component>();
        internal readonly List<GameObject> _children = new List<GameObject>();
        internal GameObject _parent;
        internal bool _asset;

        public GameObject(string name)
        {
            this.name = name;
            _comps.Add(new Transform { _go = this });
            All.Add(this);
        }

        public Transform transform => (Transform)_comps[0];
        public int layer { get; set; }

        public T GetComponent<T>()
        {
            foreach (var c in _comps) if (c is T t) return t;
            return default(T);
        }

        /// <summary>
        /// includeInactive is ignored because nothing here can be inactive, while Unity skips
        /// inactive children when it is false.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            foreach (var g in Tree()) foreach (var c in g._comps) if (c is T t) found.Add(t);
            return found.ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c._go = this;
            _comps.Add(c);
            Send(c, Awake);
            return c;
        }

        // this object and its descendants, depth first
        internal List<GameObject> Tree(List<GameObject> into = null)
        {
            into = into ?? new List<GameObject>();
            into.Add(this);
            foreach (var k in _children) k.Tree(into);
            return into;
        }

        internal void SetParent(GameObject p)
        {
            _parent?._children.Remove(this);
            _parent = p;
            if (p is null) return;
            p._children.Add(this);
            foreach (var g in Tree()) g._asset = p._asset;
        }
    }

    public class Component : Object
    {
        internal GameObject _go;
        public GameObject gameObject => _go;
        public Transform transform => _go?.transform;
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _go.GetComponentsInChildren<T>(includeInactive);
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        /// <summary>
        /// This is a plain value that does not follow the parent, unlike Unity, where moving a
        /// parent moves its children.
        /// </summary>
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
    }

    public class Rigidbody : Component { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public enum AnimatorUpdateMode { UnscaledTime }

    public class Animator : Component
    {
        public AnimatorUpdateMode updateMode { get; set; }
    }

    public enum CameraClearFlags { SolidColor }

    public class Camera : Component
    {
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; }
        public float fieldOfView { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; }
        public float depth { get; set; }
    }

    public enum LightType { Directional }
    public enum LightShadows { None }

    public class Light : Component
    {
        public LightType type { get; set; }
        public float intensity { get; set; }
        public Color color { get; set; }
        public int cullingMask { get; set; }
        public LightShadows shadows { get; set; }
    }

    public class Renderer : Component
    {
        Material[] _mats = new Material[0];
        Material _own;

        public Material[] sharedMaterials
        {
            get => (Material[])_mats.Clone();
            set => _mats = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // first access puts a copy of the first shared material in its place; later the same copy
        public Material material
        {
            get
            {
                if (_mats.Length == 0 || _mats[0] == null) return null;
                if (!ReferenceEquals(_mats[0], _own)) _mats[0] = _own = new Material(_mats[0]) { name = _mats[0].name + " (Instance)" };
                return _own;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer { }
}
