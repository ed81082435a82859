// Stand-in for the Unity engine: audio, animation, particles, cameras, renderers, canvas and colliders (state only, nothing drawn or heard).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioListener : Behaviour { public static float volume { get; set; } = 1; public static bool pause { get; set; } }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1, spatialBlend, panStereo;
        public bool loop, mute, playOnAwake = true, ignoreListenerPause;
        public int priority = 128;
        bool playing, paused;
        float startedAt, pausedTime;
        public float time { get => paused ? pausedTime : playing ? (Time.time - startedAt) * Math.Abs(pitch) : 0; set { startedAt = Time.time - value; pausedTime = value; } }
        public bool isPlaying => playing && !paused && clip != null && (loop || time < clip.length);
        public void Play() { playing = true; paused = false; startedAt = Time.time; }
        /// <summary>
        /// Both delayed overloads ignore the delay and start at once, unlike Unity, which starts
        /// the clip only after the delay.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        /// <summary>
        /// Plays nothing and leaves isPlaying as it was, unlike Unity, which plays the clip once
        /// alongside whatever the source plays.
        /// </summary>
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { }
        public void Stop() { playing = paused = false; }
        public void Pause() { if (playing && !paused) { pausedTime = time; paused = true; } }
        public void UnPause() { if (paused) { paused = false; startedAt = Time.time - pausedTime; } }
        /// <summary>
        /// Does nothing in this stub, whereas Unity creates a temporary object at the point to play
        /// the clip.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip c, Vector3 p, float volume = 1f) { }
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    /// <summary>Evaluated by straight lines between keys.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public WrapMode preWrapMode, postWrapMode;
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }
        public int length => keys.Length;
        public Keyframe this[int i] => keys[i];
        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe k) { keys = keys.Append(k).OrderBy(x => x.time).ToArray(); return Array.IndexOf(keys, k); }
        /// <summary>
        /// Tangents, preWrapMode and postWrapMode are never read: outside the keys the end values
        /// hold, where Unity loops or ping-pongs if those modes ask for it.
        /// </summary>
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time) { var a = keys[i - 1]; var b = keys[i]; return b.time == a.time ? b.value : a.value + (b.value - a.value) * (t - a.time) / (b.time - a.time); }
            return keys[keys.Length - 1].value;
        }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        /// <summary>
        /// Gives a straight line here, unlike Unity, whose curve eases with flat tangents at both
        /// ends.
        /// </summary>
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) => Linear(t0, v0, t1, v1);
        public static AnimationCurve Constant(float t0, float t1, float v) => Linear(t0, v, t1, v);
    }

    /// <summary>Every animator state counts as one second long (no clips are read).</summary>
    public struct AnimatorStateInfo
    {
        internal string stateName; internal float normalized, spd;
        public bool IsName(string name) => stateName != null && (name == stateName || name.EndsWith("." + stateName));
        public bool IsTag(string tag) => false;
        public int shortNameHash => Animator.StringToHash(stateName ?? "");
        public int fullPathHash => Animator.StringToHash("Base Layer." + stateName);
        public int nameHash => fullPathHash;
        public float normalizedTime => normalized;
        public float length => 1f;
        public float speed => spd;
        public float speedMultiplier => 1f;
        public bool loop => false;
    }
    public struct AnimatorTransitionInfo { public float normalizedTime => 0; }
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public class AnimatorControllerParameter { public string name; public AnimatorControllerParameterType type; }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters_ = new Dictionary<string, object>();
        readonly Dictionary<int, string> layerState = new Dictionary<int, string>();
        readonly Dictionary<int, float> layerStart = new Dictionary<int, float>(), layerWeight = new Dictionary<int, float>();
        readonly List<StateMachineBehaviour> smbs = new List<StateMachineBehaviour>();
        RuntimeAnimatorController controller;
        /// <summary>An animator with a controller plays from its default state while enabled.</summary>
        public RuntimeAnimatorController runtimeAnimatorController { get => controller; set { controller = value; if (value != null && !driven.Contains(this)) driven.Add(this); } }
        public Avatar avatar;
        public float speed = 1;
        public bool applyRootMotion, keepAnimatorControllerStateOnDisable;
        public AnimatorCullingMode cullingMode;
        public AnimatorUpdateMode updateMode;
        public int layerCount => 1;
        public bool isInitialized => true;
        public bool hasBoundPlayables => false;
        /// <summary>The parameters the game has set so far (no controller is read).</summary>
        public AnimatorControllerParameter[] parameters => this.parameters_.Select(kv => new AnimatorControllerParameter { name = kv.Key, type = kv.Value is float ? AnimatorControllerParameterType.Float : kv.Value is int ? AnimatorControllerParameterType.Int : AnimatorControllerParameterType.Bool }).ToArray();
        /// <summary>
        /// Gives other numbers than Unity's hash for the same name.
        /// </summary>
        public static int StringToHash(string name) { unchecked { int h = 23; foreach (var c in name) h = h * 31 + c; return h; } }
        T Get<T>(string n) => parameters_.TryGetValue(n, out var v) && v is T t ? t : default;
        /// <summary>Sets the trigger; where the controller has a clip for it, that clip plays from now (its events fire at their times).</summary>
        public void SetTrigger(string n)
        {
            parameters_[n] = true;
            if (runtimeAnimatorController == null || !runtimeAnimatorController.triggers.TryGetValue(n, out var c)) return;
            Play(c.name, 0);
            clip = c; clipFired = 0;
            if (!driven.Contains(this)) driven.Add(this);
        }
        AnimationClip clip; int clipFired;
        // The playing clip's events that are due: each calls its method on this object's behaviours; its active curves set their objects.
        void FireClipEvents()
        {
            if (clip == null) return;
            var at = GetCurrentAnimatorStateInfo(0).normalizedTime;
            foreach (var (path, curve) in clip.activeCurves) transform.Find(path)?.gameObject.SetActive(curve.Evaluate(at) > 0.5f);
            while (clip != null && clipFired < clip.events.Length && clip.events[clipFired].time <= at)
            {
                var e = clip.events[clipFired++];
                foreach (var b in GetComponents<MonoBehaviour>()) Engine.CallEvent(b, e);
            }
        }
        /// <summary>
        /// Integer ids are stored under their decimal text, so SetTrigger(StringToHash("Jump"))
        /// does not set "Jump"; in Unity an id and its name are one parameter.
        /// </summary>
        public void SetTrigger(int id) => SetTrigger(id.ToString());
        public void ResetTrigger(string n) => parameters_.Remove(n);
        public void ResetTrigger(int id) => ResetTrigger(id.ToString());
        public void SetBool(string n, bool v) => parameters_[n] = v;
        public void SetBool(int id, bool v) => SetBool(id.ToString(), v);
        public bool GetBool(string n) => Get<bool>(n);
        public bool GetBool(int id) => GetBool(id.ToString());
        public void SetInteger(string n, int v) => parameters_[n] = v;
        public void SetInteger(int id, int v) => SetInteger(id.ToString(), v);
        public int GetInteger(string n) => Get<int>(n);
        public int GetInteger(int id) => GetInteger(id.ToString());
        public void SetFloat(string n, float v) => parameters_[n] = v;
        /// <summary>
        /// The damping arguments are ignored and the value is set at once, unlike Unity, which
        /// moves it toward the target over dampTime.
        /// </summary>
        public void SetFloat(string n, float v, float dampTime, float deltaTime) => SetFloat(n, v);
        public void SetFloat(int id, float v) => SetFloat(id.ToString(), v);
        public float GetFloat(string n) => Get<float>(n);
        public float GetFloat(int id) => GetFloat(id.ToString());
        /// <summary>Test hook: whether a trigger is set and not yet reset.</summary>
        public bool IsTriggerSet(string n) => parameters_.TryGetValue(n, out var v) && v is bool b && b;
        /// <summary>Enters the state: at the next update its behaviours get OnStateExit for the old state and OnStateEnter for the new one.</summary>
        public void Play(string state, int layer = -1, float normalizedTime = 0)
        {
            var l = Math.Max(layer, 0);
            if (l == 0) clip = null;
            var old = GetCurrentAnimatorStateInfo(l);
            var i = state.LastIndexOf('.');
            layerState[l] = i >= 0 ? state.Substring(i + 1) : state;
            layerStart[l] = Time.time - normalizedTime;
            // The state changes at the animator's next update: its behaviours hear of it then.
            if (!entering.ContainsKey(l)) entering[l] = old;
        }
        readonly Dictionary<int, AnimatorStateInfo> entering = new Dictionary<int, AnimatorStateInfo>();
        void Each(Action<StateMachineBehaviour> f) { foreach (var b in smbs.ToArray()) try { f(b); } catch (Exception e) { Debug.LogException(e); } }
        internal static readonly List<Animator> driven = new List<Animator>();
        /// <summary>Each frame: OnStateUpdate for the behaviours of every animator that has a state.</summary>
        internal static void StepAll()
        {
            driven.RemoveAll(a => a == null);
            foreach (var a in driven.ToArray())
                if (a.isActiveAndEnabled)
                {
                    // An enabled animator plays its controller's default state (a blank controller's is unnamed) and the clip the host registered for it.
                    if (a.layerState.Count == 0) { a.Play(a.controller?.defaultState ?? "", 0); a.clip = a.controller?.defaultClip; a.clipFired = 0; }
                    foreach (var l in a.entering.Keys.ToArray())
                    {
                        var old = a.entering[l]; a.entering.Remove(l);
                        if (old.stateName != null) a.Each(b => b.OnStateExit(a, old, l));
                        var now = a.GetCurrentAnimatorStateInfo(l); a.Each(b => b.OnStateEnter(a, now, l));
                    }
                    foreach (var l in a.layerState.Keys.ToArray()) { var info = a.GetCurrentAnimatorStateInfo(l); a.Each(b => b.OnStateUpdate(a, info, l)); }
                    a.FireClipEvents();
                    // A trigger's clip played out, a controller with a default state goes back to it (the transition at the clip's end).
                    if (a.clip != null && a.controller?.defaultState != null && a.GetCurrentAnimatorStateInfo(0).normalizedTime >= a.clip.length) a.Play(a.controller.defaultState, 0);
                }
                // A disabled animator starts over when enabled again.
                else if (!a.keepAnimatorControllerStateOnDisable) { a.layerState.Clear(); a.layerStart.Clear(); a.entering.Clear(); a.clip = null; }
        }
        /// <summary>
        /// The state name becomes the hash's decimal text, so IsName with the real name fails
        /// afterwards, whereas Unity resolves the hash to the named state.
        /// </summary>
        public void Play(int stateHash, int layer = -1, float normalizedTime = 0) => Play(stateHash.ToString(), layer, normalizedTime);
        /// <summary>
        /// Both cross-fades switch at once with no blend, so IsInTransition stays false, unlike
        /// Unity, which blends over the duration.
        /// </summary>
        public void CrossFade(string state, float duration, int layer = -1, float normalizedTime = 0) => Play(state, layer, normalizedTime);
        public void CrossFadeInFixedTime(string state, float duration, int layer = -1, float fixedTime = 0) => Play(state, layer, fixedTime);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
            => new AnimatorStateInfo { stateName = layerState.TryGetValue(layer, out var s) ? s : null, normalized = layerStart.TryGetValue(layer, out var t) ? (Time.time - t) * speed : 0, spd = speed };
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) => default;
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layer) => default;
        public bool IsInTransition(int layer) => false;
        /// <summary>
        /// Always true here; Unity gives false for a state the controller lacks.
        /// </summary>
        public bool HasState(int layer, int stateId) => true;
        public void SetLayerWeight(int layer, float w) => layerWeight[layer] = w;
        public float GetLayerWeight(int layer) => layerWeight.TryGetValue(layer, out var w) ? w : layer == 0 ? 1 : 0;
        public void Rebind() { parameters_.Clear(); layerState.Clear(); layerStart.Clear(); entering.Clear(); }
        public void Update(float deltaTime) { }
        public void StopPlayback() { }
        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            var b = smbs.OfType<T>().FirstOrDefault();
            if (b == null && gameObject.placeholder && !typeof(T).IsAbstract) { b = ScriptableObject.CreateInstance<T>(); smbs.Add(b); if (!driven.Contains(this)) driven.Add(this); }
            return b;
        }
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour => smbs.OfType<T>().ToArray();
    }
    public class Avatar : Object { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }

    public class AnimationState
    {
        public string name; public AnimationClip clip;
        public float speed = 1, time, weight = 1;
        public bool enabled;
        public WrapMode wrapMode;
        public float length => clip ? clip.length : 0;
        public float normalizedTime { get => length > 0 ? time / length : 0; set => time = value * length; }
    }

    /// <summary>Legacy animation: a clip plays for its length (blank clips are 0 long).</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        string current; float startedAt;
        public AnimationState this[string name] { get { var s = states.Find(x => x.name == name); if (s == null && gameObject.placeholder) { s = new AnimationState { name = name }; states.Add(s); } return s; } }
        public int GetClipCount() => states.Count;
        public void AddClip(AnimationClip c, string name) { states.RemoveAll(s => s.name == name); states.Add(new AnimationState { name = name, clip = c }); }
        public AnimationClip GetClip(string name) => states.Find(x => x.name == name)?.clip;
        public void RemoveClip(string name) => states.RemoveAll(s => s.name == name);
        public bool Play() => Play(clip ? clip.name : states.FirstOrDefault()?.name);
        /// <summary>
        /// Returns true for any non-null name, even one without a clip, unlike Unity, which returns
        /// false when the animation cannot be played.
        /// </summary>
        public bool Play(string name) { if (name == null) return false; current = name; startedAt = Time.time; return true; }
        public bool Play(PlayMode mode) => Play();
        public bool Play(string name, PlayMode mode) => Play(name);
        public void CrossFade(string name, float fade = 0.3f, PlayMode mode = PlayMode.StopSameLayer) => Play(name);
        /// <summary>
        /// Starts at once, unlike Unity, which waits for the other animations to finish; the queue
        /// mode is ignored.
        /// </summary>
        public AnimationState PlayQueued(string name, QueueMode q = QueueMode.CompleteOthers) { Play(name); return this[name]; }
        public void Stop() => current = null;
        public void Stop(string name) { if (current == name) current = null; }
        public void Sample() { }
        public void Rewind() => startedAt = Time.time;
        float Len(string n) => (states.Find(x => x.name == n)?.clip ?? (clip && clip.name == n ? clip : null))?.length ?? 0;
        public bool IsPlaying(string name) => current == name && isPlaying;
        public bool isPlaying => current != null && (wrapMode == WrapMode.Loop || Time.time - startedAt < Len(current));
        public IEnumerator GetEnumerator() => states.ToArray().GetEnumerator();
    }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }

    /// <summary>Plays for startDelay + duration (or until stopped when looping); emits nothing.</summary>
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant, constantMin, constantMax;
            public MinMaxCurve(float c) { constant = constantMin = constantMax = c; }
            public MinMaxCurve(float min, float max) { constant = max; constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float c) => new MinMaxCurve(c);
        }
        public struct MinMaxGradient
        {
            public Color color, colorMin, colorMax;
            public MinMaxGradient(Color c) { color = colorMin = colorMax = c; }
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
        }
        public struct MainModule
        {
            internal ParticleSystem ps;
            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public bool playOnAwake { get => ps.playOnAwake; set => ps.playOnAwake = value; }
            /// <summary>
            /// Only the constant is kept, so a two-constant range reads back as its maximum alone,
            /// unlike Unity, which keeps both ends.
            /// </summary>
            public MinMaxCurve startDelay { get => ps.startDelay; set => ps.startDelay = value.constant; }
            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value.constant; }
            public MinMaxCurve startSpeed { get => ps.startSpeed; set => ps.startSpeed = value.constant; }
            public MinMaxCurve startSize { get => ps.startSize; set => ps.startSize = value.constant; }
            public MinMaxCurve startRotation { get => ps.startRotation; set => ps.startRotation = value.constant; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value.color; }
            public float simulationSpeed { get => ps.playbackSpeed; set => ps.playbackSpeed = value; }
            /// <summary>
            /// The module is a fresh struct on each access, so a value set here (or on
            /// rateOverTime) is lost, unlike Unity, where it reaches the system.
            /// </summary>
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
            public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
        }
        public struct EmissionModule { internal ParticleSystem ps; public bool enabled { get => ps.emit; set => ps.emit = value; } public MinMaxCurve rateOverTime { get; set; } }
        public struct EmitParams { public Vector3 position, velocity; public Color32 startColor; public float startSize, startLifetime; }

        public float duration = 5, startDelay, startLifetime = 5, startSpeed = 5, startSize = 1, startRotation, playbackSpeed = 1;
        public bool loop = true, playOnAwake = true, emit = true;
        public Color startColor = Color.white;
        public int maxParticles = 1000;
        bool playing, paused; float startedAt;
        public MainModule main => new MainModule { ps = this };
        public EmissionModule emission => new EmissionModule { ps = this };
        public bool enableEmission { get => emit; set => emit = value; }
        public int particleCount => 0;
        public float time { get => playing ? Time.time - startedAt : 0; set => startedAt = Time.time - value; }
        public bool isPlaying => playing && !paused && (loop || time < startDelay + duration);
        public bool isStopped => !isPlaying && !paused;
        public bool isPaused => paused;
        public bool isEmitting => isPlaying && emit;
        IEnumerable<ParticleSystem> All(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play(bool withChildren = true) { foreach (var p in All(withChildren)) { p.playing = true; p.paused = false; p.startedAt = Time.time; } }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior b = ParticleSystemStopBehavior.StopEmitting) { foreach (var p in All(withChildren)) p.playing = p.paused = false; }
        public void Pause(bool withChildren = true) { foreach (var p in All(withChildren)) p.paused = true; }
        public void Clear(bool withChildren = true) { }
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true) { }
        public void Emit(int count) { }
        public void Emit(EmitParams p, int count) { }
        public bool IsAlive(bool withChildren = true) => All(withChildren).Any(p => p.isPlaying);
    }

    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public class Renderer : Component
    {
        Material mat; Material[] mats;
        public bool enabled { get; set; } = true;
        /// <summary>
        /// True whenever enabled and active, unlike Unity, which also needs some camera to see the
        /// renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Material sharedMaterial { get => mat; set { mat = value; mats = null; } }
        /// <summary>
        /// Gives the shared material itself, so changes reach every renderer using it, unlike
        /// Unity, which makes a per-renderer copy on first access.
        /// </summary>
        public Material material { get => mat ??= new Material((Shader)null); set => sharedMaterial = value; }
        public Material[] sharedMaterials { get => mats ?? (mat != null ? new[] { mat } : new Material[0]); set { mats = value; mat = value?.FirstOrDefault(); } }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } public bool updateWhenOffscreen { get; set; } }
    public class SpriteRenderer : Renderer { public Sprite sprite { get; set; } public Color color { get; set; } = Color.white; public bool flipX { get; set; } public bool flipY { get; set; } }
    public class LineRenderer : Renderer { public int positionCount { get; set; } public void SetPosition(int i, Vector3 p) { } public float startWidth { get; set; } public float endWidth { get; set; } }
    public class TrailRenderer : Renderer { public float time { get; set; } public void Clear() { } }
    public class ParticleSystemRenderer : Renderer { public Mesh mesh { get; set; } }
    public class MeshFilter : Component { public Mesh mesh { get; set; } = new Mesh(); public Mesh sharedMesh { get => mesh; set => mesh = value; } }
    public enum LightType { Spot, Directional, Point }
    public enum TextAlignment { Left, Center, Right }
    public class TextMesh : Component { public string text = ""; public Color color = Color.white; public int fontSize; public float characterSize = 1, lineSpacing = 1; public Font font; public FontStyle fontStyle; public TextAnchor anchor; public TextAlignment alignment; public bool richText = true; }
    public class Light : Behaviour { public Color color = Color.white; public float intensity = 1, range = 10; public LightType type = LightType.Directional; }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    /// <summary>Maps screen and viewport points through a plain orthographic view of Screen.width x Screen.height.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60, orthographicSize = 5, depth, nearClipPlane = 0.3f, farClipPlane = 1000;
        public bool orthographic;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = Color.black;
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0, 0, 1, 1);
        public float aspect => (float)Screen.width / Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        /// <summary>
        /// Unity gives the camera rendering right now; here it is always main.
        /// </summary>
        public static Camera current => main;
        public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();
        public static int allCamerasCount => allCameras.Length;
        /// <summary>The first enabled camera tagged MainCamera; a scene without one gets a blank "Main Camera".</summary>
        public static Camera main
        {
            get
            {
                var c = FindObjectsOfType<Camera>().FirstOrDefault(x => x.isActiveAndEnabled && x.CompareTag("MainCamera"));
                if (c == null && Engine.ActiveScene != "") { var g = new GameObject("Main Camera") { tag = "MainCamera", placeholder = true }; c = g.AddComponent<Camera>(); }
                return c;
            }
        }
        /// <summary>
        /// v.z is taken as a world z, unlike Unity, where it is the distance in front of the
        /// camera; rotation and rect are ignored as well.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 v) => transform.position + new Vector3((v.x - 0.5f) * 2 * orthographicSize * aspect, (v.y - 0.5f) * 2 * orthographicSize, v.z);
        public Vector3 WorldToViewportPoint(Vector3 w) { var d = w - transform.position; return new Vector3(d.x / (2 * orthographicSize * aspect) + 0.5f, d.y / (2 * orthographicSize) + 0.5f, d.z); }
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
        public Vector3 WorldToScreenPoint(Vector3 w) => ViewportToScreenPoint(WorldToViewportPoint(w));
        /// <summary>
        /// Rays start on the view plane along the camera's forward axis, so they stay parallel even
        /// where Unity's perspective camera spreads them from its position.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 s) => new Ray(ScreenToWorldPoint(s), transform.forward);
        public Ray ViewportPointToRay(Vector3 v) => new Ray(ViewportToWorldPoint(v), transform.forward);
        public void Render() { }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder, sortingLayerID;
        public string sortingLayerName = "Default";
        public bool overrideSorting, pixelPerfect;
        public float planeDistance = 100, scaleFactor = 1, referencePixelsPerUnit = 100;
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas { get { Canvas r = this; for (var t = transform.parent; t != null; t = t.parent) { var c = t.gameObject.comps.OfType<Canvas>().FirstOrDefault(); if (c != null) r = c; } return r; } }
        public static void ForceUpdateCanvases() { }
    }
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
    }
    public class CanvasRenderer : Component
    {
        float a = 1; Color c = Color.white;
        public void SetAlpha(float alpha) => a = alpha;
        public float GetAlpha() => a;
        public void SetColor(Color color) => c = color;
        public Color GetColor() => c;
        public bool cull { get; set; }
    }
    public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
        {
            var c = new Vector3[4]; rect.GetWorldCorners(c);
            return screenPoint.x >= c[0].x && screenPoint.x <= c[2].x && screenPoint.y >= c[0].y && screenPoint.y <= c[2].y;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        { localPoint = rect.InverseTransformPoint(screenPoint); return true; }
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        { worldPoint = screenPoint; return true; }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : (Vector2)worldPoint;
    }

    /// <summary>
    /// Bounds here are a zero-size box at the object's position, and SphereCollider inherits them
    /// without its radius, unlike Unity, which encloses the collider's shape.
    /// </summary>
    public class Collider : Component { public bool enabled { get; set; } = true; public bool isTrigger { get; set; } public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero); }
    /// <summary>Its bounds: the box at its center, sized by its size and the object's scale (rotation not taken).</summary>
    public class BoxCollider : Collider { public Vector3 center { get; set; } public Vector3 size { get; set; } = Vector3.one; public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); }
    public class SphereCollider : Collider { public Vector3 center { get; set; } public float radius { get; set; } = 0.5f; }
    /// <summary>
    /// Velocity is stored but never applied, so nothing moves or falls, unlike Unity's physics.
    /// </summary>
    public class Rigidbody : Component { public Vector3 velocity { get; set; } public bool isKinematic { get; set; } public bool useGravity { get; set; } = true; }
}
