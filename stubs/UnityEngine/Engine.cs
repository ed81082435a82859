// Stand-in for the Unity engine: the frame loop, lifecycle calls, scene registry, placeholders, clone and destroy.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Drives the stand-in engine: the host (Player or a test) calls Tick / RunFrames, registers scenes and resets.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly ConcurrentQueue<Action> mainQueue = new ConcurrentQueue<Action>();
        static readonly Dictionary<string, List<(string obj, Type[] types)>> scenes = new Dictionary<string, List<(string, Type[])>>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
        static bool inTick, inLoad;
        static int suspend;
        static string pendingScene;
        internal static string activeScene = "";
        internal static int sceneHandle;
        /// <summary>How deep placeholder fields of game behaviours are filled with further blank behaviours.</summary>
        public static int MaxPlaceholderDepth = 3;

        internal class Invocation { public MonoBehaviour owner; public string method; public float at, rate; }

        // ---- host API ----
        /// <summary>Registers a scene: its root object "SceneBehaviour" gets these behaviours.</summary>
        public static void RegisterScene(string scene, params Type[] rootBehaviours) => RegisterSceneObject(scene, "SceneBehaviour", rootBehaviours);
        /// <summary>Adds a further root object (name and behaviours) to a registered scene.</summary>
        public static void RegisterSceneObject(string scene, string objectName, params Type[] behaviourTypes)
        {
            if (!scenes.TryGetValue(scene, out var l)) scenes[scene] = l = new List<(string, Type[])>();
            l.Add((objectName, behaviourTypes));
        }
        static readonly Dictionary<(Type, string), int> arraySizes = new Dictionary<(Type, string), int>();
        /// <summary>Sizes a serialized array field of a game type as its scene or prefab would; the slots get blanks.</summary>
        public static void RegisterArraySize(Type owner, string field, int size) => arraySizes[(owner, field)] = size;
        static readonly Dictionary<(Type, string), string> fieldPaths = new Dictionary<(Type, string), string>();
        /// <summary>Where a serialized field's object lies below its owner in the scene or prefab (a path of names), where the code walks up from it.</summary>
        public static void RegisterFieldPath(Type owner, string field, string path) => fieldPaths[(owner, field)] = path;
        static readonly Dictionary<(Type, string), object> fieldValues = new Dictionary<(Type, string), object>();
        /// <summary>A serialized value that the scene or prefab holds for a field of a game type; like the scene's value it stands over the field's initializer.</summary>
        public static void RegisterFieldValue(Type owner, string field, object value) => fieldValues[(owner, field)] = value;
        public static bool IsSceneRegistered(string scene) => scenes.ContainsKey(scene);
        public static void ClearScenes() => scenes.Clear();
        /// <summary>Loads a scene now (or at the end of the current frame when called inside one).</summary>
        public static void LoadScene(string scene) { if (inTick || inLoad) pendingScene = scene; else DoLoad(scene); }
        /// <summary>Queues an action to run on the main thread at the start of the next frame (thread-safe).</summary>
        public static void RunOnMainThread(Action a) => mainQueue.Enqueue(a);
        public static void RunFrames(int n, float dt = 1f / 30f) { for (int i = 0; i < n; i++) Tick(dt); }
        public static void RunFor(float seconds, float dt = 1f / 30f) { var end = Time.unscaledTime + seconds - dt / 2; while (Time.unscaledTime < end) Tick(dt); }
        public static IEnumerable<GameObject> Roots => objects.Where(g => !g.destroyed && g.transform.parentF == null).ToArray();
        public static string ActiveScene => activeScene;

        /// <summary>Forgets every object, coroutine and invoke (they compare equal to null afterwards) and sets time back to 0.</summary>
        public static void Reset(bool clearScenes = false)
        {
            foreach (var g in objects) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); Animator.driven.Clear(); routines.Clear(); invokes.Clear(); destroyQueue.Clear();
            while (mainQueue.TryDequeue(out _)) { }
            if (clearScenes) scenes.Clear();
            pendingScene = null; activeScene = ""; inTick = inLoad = false; suspend = 0;
            Time.Reset();
            Input.Reset();
            Resources.ClearCache();
            PlayerPrefs.Reload();
            Application.quitRequested = false;
        }

        /// <summary>One frame: main-thread queue, Start, Update, Invoke, coroutines, LateUpdate, end-of-frame coroutines, destroys, scene load.</summary>
        public static void Tick(float dt)
        {
            if (inTick) throw new InvalidOperationException("Engine.Tick is not reentrant");
            inTick = true;
            try
            {
                Time.Advance(dt);
                while (mainQueue.TryDequeue(out var a)) { try { a(); } catch (Exception e) { Debug.LogException(e); } }
                foreach (var m in behaviours.ToArray())
                    if (m.live && !m.started && !m.destroyed) { m.started = true; var r = Call(m, "Start") as IEnumerator; if (r != null) Start(m, r, null); }
                foreach (var m in behaviours.ToArray()) if (m.live && m.started && !m.destroyed) Call(m, "Update");
                Animator.StepAll();
                foreach (var inv in invokes.ToArray())
                {
                    if (!invokes.Contains(inv)) continue;
                    if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
                    if (Time.time < inv.at) continue;
                    if (inv.rate < 0) invokes.Remove(inv); else inv.at += Math.Max(inv.rate, 0.001f);
                    Call(inv.owner, inv.method);
                }
                StepRoutines(false);
                foreach (var m in behaviours.ToArray()) if (m.live && m.started && !m.destroyed) Call(m, "LateUpdate");
                StepRoutines(true);
                foreach (var d in destroyQueue.ToArray())
                    if (d.at <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.obj); }
                Input.EndFrame();
            }
            finally { inTick = false; }
            if (pendingScene != null) { var s = pendingScene; pendingScene = null; DoLoad(s); }
        }

        static void StepRoutines(bool endOfFrame)
        {
            foreach (var c in routines.ToArray())
            {
                if (!c.done && (c.owner.destroyed || !c.owner.go.activeInHierarchy)) c.done = true;
                if (c.Ready(endOfFrame)) c.Step();
            }
            routines.RemoveAll(c => c.done);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (owner.go == null || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine, method = method };
            c.stack.Push(routine);
            routines.Add(c);
            c.Step();
            return c;
        }

        // ---- lifecycle ----
        internal static object Call(MonoBehaviour m, string name, object arg = null)
        {
            var t = m.GetType();
            if (!methods.TryGetValue((t, name, arg != null), out var mi))
            {
                for (var k = t; mi == null && k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                    mi = k.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Where(x => x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length <= (arg != null ? 1 : 0))
                        .OrderBy(x => x.GetParameters().Length == (arg != null ? 1 : 0) ? 0 : 1).FirstOrDefault();
                methods[(t, name, arg != null)] = mi;
            }
            if (mi == null) return null;
            var ps = mi.GetParameters();
            var args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            try { return mi.Invoke(m, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        /// <summary>An animation event: the behaviour's method of that name, given the event's parameter of the type the method takes.</summary>
        internal static void CallEvent(MonoBehaviour m, AnimationEvent e)
        {
            var p = m.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(x => x.Name == e.functionName && x.GetParameters().Length == 1)?.GetParameters()[0].ParameterType;
            Call(m, e.functionName, p == null ? null : p == typeof(int) ? e.intParameter : p == typeof(float) ? e.floatParameter
                : p == typeof(string) ? e.stringParameter : p == typeof(AnimationEvent) ? e : (object)e.objectReferenceParameter);
        }

        internal static void Refresh(GameObject go)
        {
            if (suspend > 0 || go.asset) return;
            var list = new List<MonoBehaviour>();
            void Collect(Transform t) { list.AddRange(t.go.comps.OfType<MonoBehaviour>()); foreach (var k in t.kids) Collect(k); }
            Collect(go.transform);
            foreach (var m in list) RefreshOne(m);
        }

        internal static void RefreshOne(MonoBehaviour m)
        {
            if (suspend > 0 || m.destroyed || m.go == null || m.go.asset || m.go.destroyed) return;
            bool act = m.go.activeInHierarchy;
            if (act && !m.awoken)
            {
                m.awoken = true; Call(m, "Awake");
                if (m.destroyed) return;
                act = m.go.activeInHierarchy;
            }
            bool should = act && m.enabledF;
            if (should && !m.live) { m.live = true; Call(m, "OnEnable"); }
            else if (!should && m.live) { m.live = false; Call(m, "OnDisable"); }
            if (!act) foreach (var c in routines) if (c.owner == m) c.done = true;
        }

        internal static Component Add(GameObject go, Type t, bool fill, int depth)
        {
            if (t == typeof(Transform) || t == typeof(RectTransform)) return go.transform;
            if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface)
            {
                Debug.LogError("AddComponent: '" + t.Name + "' is not a concrete Component type");
                return null;
            }
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && !rt.IsAbstract && !go.comps.Any(c => rt.IsInstanceOfType(c))) Add(go, rt, fill, depth);
            var comp = (Component)Activator.CreateInstance(t, true);
            comp.go = go;
            go.comps.Add(comp);
            if (comp is MonoBehaviour m && !go.asset) behaviours.Add(m);
            if (fill) Fill(comp, go, depth);
            if (comp is MonoBehaviour mb) RefreshOne(mb);
            return comp;
        }

        // ---- placeholders ----
        // The game's behaviours that a scene holds once; engine parts (a Camera, a Canvas) are made blank as anywhere.
        static bool IsSceneRootType(Type t) => t.Assembly != typeof(Engine).Assembly && scenes.Values.Any(l => l.Any(e => e.types.Contains(t)));

        internal static Component MakeMissing(GameObject go, Type t)
        {
            if (t.IsInterface || IsSceneRootType(t)) return null;
            if (t.IsAbstract || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) t = Concrete(t);
            var c = t == null ? null : Add(go, t, true, 0);
            // It stands for a part the instance had from the start, so it has woken even where the object is inactive now.
            if (c is MonoBehaviour m && !m.awoken && !go.asset && suspend == 0) { m.awoken = true; Call(m, "Awake"); }
            return c;
        }

        static Type Concrete(Type t)
        {
            if (!t.IsAbstract && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour)) return t;
            if (t == typeof(UI.Graphic) || t == typeof(UI.MaskableGraphic)) return typeof(UI.Image);
            if (t == typeof(UI.Selectable)) return typeof(UI.Button);
            if (t == typeof(Renderer)) return typeof(MeshRenderer);
            if (t == typeof(Collider)) return typeof(BoxCollider);
            return null;
        }

        internal static GameObject Blank(string name, Transform parent)
        {
            var g = new GameObject(name, parent != null && parent.go.asset) { placeholder = true };
            if (parent != null) { g.transform.parentF = parent; parent.kids.Add(g.transform); }
            return g;
        }

        static Transform Child(GameObject owner, string name)
        {
            var t = owner.transform;
            foreach (var n in name.Split('/')) t = t.kids.Find(k => !k.go.destroyed && k.go.name == n) ?? Blank(n, t).transform;
            return t;
        }

        static bool Serialized(FieldInfo f)
            => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
               && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.FieldType.IsSubclassOf(typeof(Delegate));

        static IEnumerable<FieldInfo> GameFields(Type t)
        {
            for (var k = t; k != null && k != typeof(object) && k.Assembly != typeof(Engine).Assembly; k = k.BaseType)
                foreach (var f in k.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (Serialized(f)) yield return f;
        }

        /// <summary>Gives null serialized fields of a game object (behaviour or [Serializable] class) blank values.</summary>
        internal static void Fill(object target, GameObject owner, int depth)
        {
            foreach (var f in GameFields(target.GetType()))
            {
                if (fieldValues.TryGetValue((f.DeclaringType, f.Name), out var held)) { f.SetValue(target, held); continue; }
                if (f.GetValue(target) == null && arraySizes.TryGetValue((f.DeclaringType, f.Name), out var size))
                    f.SetValue(target, Array.CreateInstance(f.FieldType.GetElementType(), size));
                // An array the game sizes itself (new Transform[5]) gets blanks for its empty slots, as a prefab would fill them.
                if (f.GetValue(target) is Array arr && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                    for (int i = 0; i < arr.Length; i++)
                        if (arr.GetValue(i) == null) arr.SetValue(BlankValue(f.FieldType.GetElementType(), f.Name + i, owner, depth, target), i);
                if (f.GetValue(target) != null) continue;
                object v = null;
                try { v = BlankValue(f.FieldType, fieldPaths.TryGetValue((f.DeclaringType, f.Name), out var path) ? path : f.Name, owner, depth, target); }
                catch (Exception e) { Debug.LogWarning("placeholder for " + f.Name + ": " + e.Message); }
                if (v != null) f.SetValue(target, v);
            }
        }

        static object BlankValue(Type ft, string name, GameObject owner, int depth, object self)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (ft == typeof(GameObject)) return Child(owner, name).gameObject;
            if (ft == typeof(Transform) || ft == typeof(RectTransform)) return Child(owner, name);
            if (typeof(Component).IsAssignableFrom(ft))
            {
                // A picture or text field names a part of its own (a child), not the owner's.
                for (var a = typeof(UI.Graphic).IsAssignableFrom(ft) ? null : owner.transform; a != null; a = a.parentF)
                {
                    var c = a.go.comps.FirstOrDefault(x => !x.destroyed && x != self && ft.IsInstanceOfType(x));
                    if (c != null) return c;
                }
                var ct = Concrete(ft);
                if (ct == null || IsSceneRootType(ct) || depth >= MaxPlaceholderDepth) return null;
                return Add(Child(owner, name).gameObject, ct, true, depth + 1);
            }
            if (ft == typeof(Sprite)) return Sprite.Blank();
            if (ft == typeof(Texture) || ft == typeof(Texture2D)) return new Texture2D(1, 1);
            if (ft == typeof(AudioClip)) return AudioClip.Create(name, 1, 1, 44100, false);
            if (ft == typeof(Material)) return new Material((Shader)null);
            if (ft == typeof(Font)) return new Font();
            if (typeof(Events.UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract) return Activator.CreateInstance(ft);
            if (ft.IsClass && !ft.IsAbstract && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && depth < MaxPlaceholderDepth
                && ft.Assembly != typeof(object).Assembly && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var o = Activator.CreateInstance(ft, true);
                Fill(o, owner, depth + 1);
                return o;
            }
            return null;
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool worldStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var a = original.CloneAsset();
                a.name = original.name + "(Clone)";
                return a;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            suspend++;
            GameObject root;
            try
            {
                root = CopyTree(src, null, map, pairs);
                root.name = src.name + "(Clone)";
                foreach (var (from, to) in pairs) CopyFields(from, to, map);
                // A copied animator with a controller plays it, as one given its controller does.
                foreach (var (_, to) in pairs) if (to is Animator an && an.runtimeAnimatorController != null) an.runtimeAnimatorController = an.runtimeAnimatorController;
                if (parent != null)
                {
                    Vector3 wp = src.transform.position; Quaternion wr = src.transform.rotation;
                    root.transform.parentF = parent; parent.kids.Add(root.transform);
                    if (worldStays) { root.transform.position = wp; root.transform.rotation = wr; }
                }
                foreach (var (from, to) in pairs) if (from.go.placeholder && to is MonoBehaviour) Fill(to, to.go, 0);
            }
            finally { suspend--; }
            Refresh(root);
            return original is Component oc ? (Object)map[oc] : root;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name) { activeF = src.activeF, placeholder = src.placeholder, tag = src.tag, layer = src.layer };
            map[src] = g;
            if (parent != null) { g.transform.parentF = parent; parent.kids.Add(g.transform); }
            foreach (var c in src.comps)
            {
                if (c.destroyed) continue;
                Component n;
                if (c is Transform) n = g.transform;
                else
                {
                    n = (Component)Activator.CreateInstance(c.GetType(), true);
                    n.go = g; g.comps.Add(n);
                    if (n is MonoBehaviour m) behaviours.Add(m);
                }
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var k in src.transform.kids) if (!k.go.destroyed) CopyTree(k.go, g.transform, map, pairs);
            return g;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabledF = b.enabledF;
            if (from is Transform ft)
            {
                var tt = (Transform)to;
                tt.localPosition = ft.localPosition; tt.localRotation = ft.localRotation; tt.localScale = ft.localScale;
                if (ft is RectTransform fr && tt is RectTransform tr) { tr.sizeDelta = fr.sizeDelta; tr.anchorMin = fr.anchorMin; tr.anchorMax = fr.anchorMax; tr.pivot = fr.pivot; }
                return;
            }
            foreach (var f in CopiedFields(from.GetType())) f.SetValue(to, CloneValue(f.GetValue(from), map));
        }

        // The game's serialized fields, and every kept field of the engine's own component classes.
        static IEnumerable<FieldInfo> CopiedFields(Type t)
        {
            for (var k = t; k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component); k = k.BaseType)
                foreach (var f in k.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (k.Assembly == typeof(Engine).Assembly ? !f.IsNotSerialized && !f.IsInitOnly : Serialized(f)) yield return f;
        }

        static object CloneValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || v is Delegate) return v;
            // A plain serializable object that is reached twice stays one shared object in the
            // copy. Unity, without SerializeReference, serializes plain classes by value, so its
            // clone gets two separate objects.
            if (map.TryGetValue(v, out var m)) return m;
            if (v is Object || v.GetType().IsValueType) return v;
            // A copied UnityEvent starts with no listeners here. Unity's Instantiate keeps the
            // event's serialized persistent listeners and drops only those added with AddListener.
            if (v is Events.UnityEventBase) return Activator.CreateInstance(v.GetType(), true);
            if (v is Array a)
            {
                var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map), i);
                return na;
            }
            var t = v.GetType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var e in (IList)v) nl.Add(CloneValue(e, map));
                return nl;
            }
            // An object of a class not marked Serializable, or of a core library type, is shared
            // by reference with the original. Unity does not serialize such a field, so its clone
            // does not get the original's object.
            if (!t.IsSerializable || t.Assembly == typeof(object).Assembly) return v;
            var o = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            map[v] = o;
            for (var k = t; k != null && k != typeof(object); k = k.BaseType)
                foreach (var f in k.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(o, f.IsNotSerialized ? f.GetValue(v) : CloneValue(f.GetValue(v), map));
            return o;
        }

        // ---- Destroy and Find ----
        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            switch (o)
            {
                case GameObject g:
                    var all = new List<GameObject>();
                    void Collect(GameObject x) { all.Add(x); foreach (var k in x.transform.kids) Collect(k.go); }
                    Collect(g);
                    var ms = all.SelectMany(x => x.comps.OfType<MonoBehaviour>()).ToArray();
                    foreach (var m in ms) if (m.live) { m.live = false; Call(m, "OnDisable"); }
                    foreach (var m in ms) if (m.awoken) Call(m, "OnDestroy");
                    g.transform.parentF?.kids.Remove(g.transform);
                    foreach (var x in all)
                    {
                        x.destroyed = true;
                        foreach (var c in x.comps) Forget(c);
                        objects.Remove(x);
                    }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        if (mb.live) { mb.live = false; Call(mb, "OnDisable"); }
                        if (mb.awoken) Call(mb, "OnDestroy");
                    }
                    c.go.comps.Remove(c);
                    Forget(c);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour m)
            {
                m.live = false;
                behaviours.Remove(m);
                foreach (var r in routines) if (r.owner == m) r.done = true;
                invokes.RemoveAll(i => i.owner == m);
            }
        }

        internal static IEnumerable<Object> SceneComponents(Type t, bool includeInactive)
        {
            foreach (var g in objects.ToArray())
            {
                if (g.destroyed || (!includeInactive && !g.activeInHierarchy)) continue;
                if (t.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.comps.ToArray()) if (!c.destroyed && t.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- scenes ----
        static void DoLoad(string name)
        {
            if (!scenes.TryGetValue(name, out var list))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered with Engine.RegisterScene.");
                return;
            }
            inLoad = true;
            try
            {
                foreach (var r in Roots.Where(g => !g.keep)) DestroyNow(r);
                foreach (var d in destroyQueue.ToArray()) if (d.obj == null) destroyQueue.Remove(d);
                activeScene = name; sceneHandle++;
                Time.levelLoadTime = Time.time;
                var made = new List<GameObject>();
                suspend++;
                try
                {
                    foreach (var (obj, types) in list)
                    {
                        // Each registered root is built as a new object with that name, and its
                        // behaviours get blank values for their null serialized fields. Unity
                        // instead builds the objects stored in the scene, with the values saved
                        // there.
                        var g = new GameObject(obj) { placeholder = true };
                        made.Add(g);
                        foreach (var t in types) Add(g, t, true, 0);
                    }
                }
                finally { suspend--; }
                foreach (var g in made) Refresh(g);
            }
            finally { inLoad = false; }
            SceneManagement.SceneManager.RaiseLoaded();
        }
    }
}
