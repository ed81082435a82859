// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour and Instantiate/Destroy/Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Object
    {
        static int nextId;
        internal int id = ++nextId;
        internal bool destroyed;
        string _name = "";
        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        internal Object CloneAsset() { var o = (Object)MemberwiseClone(); o.id = ++nextId; o.destroyed = false; return o; }
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object o) => o is Object u ? this == u : (o == null && IsNull(this));
        public override int GetHashCode() => id;
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object o) => Destroy(o, 0f);
        public static void Destroy(Object o, float t) { if (!IsNull(o)) Engine.destroyQueue.Add((o, Time.time + t)); }
        public static void DestroyObject(Object o, float t = 0f) => Destroy(o, t);
        /// <summary>
        /// The allowDestroyingAssets flag is ignored here, so an asset is destroyed like a scene
        /// object; Unity refuses to destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object o, bool allowDestroyingAssets = false) => Engine.DestroyNow(o);
        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            // A child object's whole root hierarchy is kept here; Unity applies DontDestroyOnLoad
            // only to root objects and warns instead when given a child.
            if (go != null) go.transform.root.gameObject.keep = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Engine.Clone(original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var c = (T)Engine.Clone(original, parent, false);
            var t = (c as GameObject)?.transform ?? (c as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return c;
        }
        public static Object Instantiate(Object original) => Engine.Clone(original, null, false);
        public static Object Instantiate(Object original, Transform parent) => Engine.Clone(original, parent, false);
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) => Engine.Clone(original, parent, worldPositionStays);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Instantiate<Object>(original, position, rotation, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Instantiate<Object>(original, position, rotation, parent);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type t) => Engine.SceneComponents(t, false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.SceneComponents(typeof(T), false).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type t) => Engine.SceneComponents(t, false).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool activeF = true, asset, keep;
        /// <summary>A blank stand-in for scene/prefab content: missing child paths and components are made on first use.</summary>
        public bool placeholder;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false) { foreach (var t in components) AddComponent(t); }
        internal GameObject(string name, bool asset)
        {
            this.name = name; this.asset = asset;
            // Every object gets a RectTransform as its first component here, where Unity gives
            // ordinary objects a plain Transform.
            var t = new RectTransform(); t.go = this; comps.Add(t);
            if (!asset) Engine.objects.Add(this);
        }
        /// <summary>
        /// The primitive is an empty object named after its type here; Unity also adds mesh,
        /// renderer and collider components.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString());

        public Transform transform => (Transform)comps[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeF;
        public bool activeInHierarchy => activeF && !destroyed && (transform.parentF == null ? !asset : transform.parentF.go.activeInHierarchy);
        public bool active { get => activeInHierarchy; set => SetActive(value); }
        public bool isStatic { get; set; }
        /// <summary>
        /// This is always the active scene here, whichever scene the object was loaded into; Unity
        /// returns the object's own scene.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();
        public void SetActive(bool value)
        {
            if (activeF == value || destroyed) return;
            activeF = value;
            Engine.Refresh(this);
        }
        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t) => Engine.Add(this, t, false, 0);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t)
        {
            foreach (var c in comps) if (!c.destroyed && t.IsInstanceOfType(c)) return c;
            return placeholder ? Engine.MakeMissing(this, t) : null;
        }
        public Component GetComponent(string type) => comps.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        public T[] GetComponents<T>() => comps.Where(c => !c.destroyed).OfType<T>().ToArray();
        public Component[] GetComponents(Type t) => comps.Where(c => !c.destroyed && t.IsInstanceOfType(c)).ToArray();
        public void GetComponents<T>(List<T> result) { result.Clear(); result.AddRange(GetComponents<T>()); }
        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type t, bool includeInactive = false)
            => InChildren(t, includeInactive).FirstOrDefault() ?? (placeholder ? Engine.MakeMissing(this, t) : null);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => InChildren(t, includeInactive).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); result.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            for (var t = transform; t != null; t = t.parentF)
                if (includeInactive || t.go.activeInHierarchy) r.AddRange(t.go.GetComponents<T>());
            return r.ToArray();
        }
        internal IEnumerable<Component> InChildren(Type t, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !asset) yield break;
            foreach (var c in comps.ToArray()) if (!c.destroyed && t.IsInstanceOfType(c)) yield return c;
            foreach (var k in transform.kids.ToArray())
                if (includeInactive || k.go.activeF)
                    foreach (var c in k.go.InChildren(t, includeInactive)) yield return c;
        }

        public void SendMessage(string method, object value = null, SendMessageOptions o = SendMessageOptions.RequireReceiver)
        { foreach (var c in comps.OfType<MonoBehaviour>().ToArray()) Engine.Call(c, method, value); }
        public void SendMessage(string method, SendMessageOptions o) => SendMessage(method, null, o);
        public void BroadcastMessage(string method, object value = null, SendMessageOptions o = SendMessageOptions.RequireReceiver)
        { foreach (var c in InChildren(typeof(MonoBehaviour), false).ToArray()) Engine.Call((MonoBehaviour)c, method, value); }

        public static GameObject Find(string path)
        {
            path = path.TrimStart('/');
            var parts = path.Split('/');
            foreach (var go in Engine.objects.ToArray())
            {
                if (go.destroyed || go.name != parts[0] || (parts.Length > 1 && go.transform.parentF != null)) continue;
                var t = parts.Length == 1 ? go.transform : go.transform.Find(string.Join("/", parts.Skip(1)));
                // A path is followed from an active root, as Unity does; its end may be inactive.
                if (t != null && (parts.Length == 1 ? t.go.activeInHierarchy : go.activeSelf)) return t.go;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag that is not defined just gives an empty result here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.Where(g => !g.destroyed && g.tag == tag && g.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set { if (go != null) go.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public Component GetComponent(string t) => go.GetComponent(t);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public Component[] GetComponents(Type t) => go.GetComponents(t);
        public void GetComponents<T>(List<T> r) => go.GetComponents(r);
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t, bool includeInactive = false) => go.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => go.GetComponentsInChildren(t, includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> r) => go.GetComponentsInChildren(includeInactive, r);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string m, object v = null, SendMessageOptions o = SendMessageOptions.RequireReceiver) => go.SendMessage(m, v, o);
        public void SendMessage(string m, SendMessageOptions o) => go.SendMessage(m, null, o);
        public void BroadcastMessage(string m, object v = null, SendMessageOptions o = SendMessageOptions.RequireReceiver) => go.BroadcastMessage(m, v, o);
    }

    public class Behaviour : Component
    {
        internal bool enabledF = true;
        public bool enabled
        {
            get => enabledF;
            set { if (enabledF == value) return; enabledF = value; if (this is MonoBehaviour m && go != null) Engine.RefreshOne(m); }
        }
        public bool isActiveAndEnabled => enabledF && go != null && go.activeInHierarchy;
    }
}
