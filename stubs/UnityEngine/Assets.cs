// Stand-in for the Unity engine: Resources, AssetBundle, WWW and the asset types (read from resources/ or blank placeholders).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type t) { var o = (ScriptableObject)Activator.CreateInstance(t, true); o.name = ""; return o; }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string name) { data = bytes; this.name = name; }
        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return System.Text.Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
        public byte[] bytes => (byte[])data.Clone();
        public override string ToString() => text;
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, ETC_RGB4 = 34 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; }
    }
    public class Texture2D : Texture
    {
        Color[] pixels;
        byte[] encoded;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        public Texture2D(int width, int height) { this.width = Math.Max(1, width); this.height = Math.Max(1, height); }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { this.format = format; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height, format, mipmap) { }
        Color[] P => pixels ??= new Color[width * height];
        /// <summary>
        /// Coordinates outside the texture are always clamped to the nearest edge pixel here,
        /// whatever wrapMode says, while Unity clamps or repeats them according to the texture's
        /// wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => P[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) P[y * width + x] = c; }
        public Color[] GetPixels() => (Color[])P.Clone();
        public void SetPixels(Color[] c) => pixels = (Color[])c.Clone();
        public Color32[] GetPixels32() => P.Select(c => (Color32)c).ToArray();
        public void SetPixels32(Color32[] c) => pixels = c.Select(x => (Color)x).ToArray();
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        public bool Resize(int w, int h) { width = w; height = h; pixels = null; return true; }
        /// <summary>Keeps the bytes; width and height are read from a PNG header when there is one.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            // Unity decodes PNG or JPG data into pixels and returns false for data it cannot
            // decode. This returns true for any non-empty bytes, leaves the pixels blank, and
            // keeps the old size for a JPG.
            if (data == null || data.Length == 0) return false;
            encoded = data; pixels = null;
            if (data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                // The PNG width and height are big-endian 32-bit values at bytes 16–19 and 20–23.
                // For example, bytes 00 00 01 00 give 256.
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            return true;
        }
        public void LoadRawTextureData(byte[] data) { encoded = data; }
        /// <summary>
        /// Unity encodes the current pixels. These return whatever bytes were last loaded,
        /// unchanged and possibly not PNG or JPG, ignore SetPixel changes, and return an empty
        /// array when nothing was loaded.
        /// </summary>
        public byte[] EncodeToPNG() => encoded ?? new byte[0];
        public byte[] EncodeToJPG(int quality = 75) => encoded ?? new byte[0];
        /// <summary>
        /// Each access builds a new 1×1 texture whose pixels are never set to white or black. Unity
        /// returns a small texture that is actually filled with that colour.
        /// </summary>
        public static Texture2D whiteTexture => new Texture2D(1, 1);
        public static Texture2D blackTexture => new Texture2D(1, 1);
    }
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
        public bool Create() => true;
        public void Release() { }
    }

    public enum SpriteMeshType { FullRect, Tight }
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100;
        public Vector4 border { get; private set; }
        /// <summary>
        /// The bounds are always centred on the origin. In Unity the centre moves with the pivot.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, border = border, name = texture ? texture.name : "" };
        internal static Sprite Blank(string name = "") => new Sprite { texture = new Texture2D(1, 1) { name = name }, rect = new Rect(0, 0, 1, 1), pivot = new Vector2(0.5f, 0.5f), name = name };
    }

    public class Shader : Object
    {
        /// <summary>
        /// Unity returns null for a shader name it does not know. Here every name gives a new
        /// Shader.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) => name.GetHashCode();
        public static void SetGlobalFloat(string name, float v) { }
        public static void SetGlobalFloat(int id, float v) { }
        public static void WarmupAllShaders() { }
    }
    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; props = new Dictionary<string, object>(source.props); name = source.name; }
        /// <summary>
        /// A value is read back only as the type it was stored with. So GetColor after SetVector
        /// gives white here, while Unity treats colour and vector properties as the same four
        /// values.
        /// </summary>
        T Get<T>(string n, T d) => props.TryGetValue(n, out var v) && v is T t ? t : d;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public void SetTextureOffset(string n, Vector2 v) => props[n + "_Offset"] = v;
        public Vector2 GetTextureOffset(string n) => Get(n + "_Offset", Vector2.zero);
        public void SetTextureScale(string n, Vector2 v) => props[n + "_Scale"] = v;
        public Vector2 GetTextureScale(string n) => Get(n + "_Scale", Vector2.one);
        /// <summary>
        /// Always true here, while Unity answers by whether the shader declares the property.
        /// </summary>
        public bool HasProperty(string n) => true;
        public void SetFloat(string n, float v) => props[n] = v;
        public float GetFloat(string n) => Get(n, 0f);
        public void SetInt(string n, int v) => props[n] = (float)v;
        public int GetInt(string n) => (int)Get(n, 0f);
        public void SetColor(string n, Color v) => props[n] = v;
        public Color GetColor(string n) => Get(n, Color.white);
        public void SetTexture(string n, Texture v) => props[n] = v;
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public void SetVector(string n, Vector4 v) => props[n] = v;
        public Vector4 GetVector(string n) => Get(n, Vector4.zero);
        public void EnableKeyword(string k) { }
        public void DisableKeyword(string k) { }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public class Font : Object { public Material material { get; set; } public int fontSize => 14; }

    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency == 0 ? 0 : (float)samples / frequency;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        /// <summary>
        /// The sample buffer is never filled or stored, although both calls report success.
        /// </summary>
        public bool GetData(float[] data, int offset) => true;
        public bool SetData(float[] data, int offset) => true;
    }

    /// <summary>
    /// RecalculateNormals and RecalculateBounds do nothing, and bounds stays whatever was assigned.
    /// Unity computes both from the vertices.
    /// </summary>
    public class Mesh : Object { public void RecalculateNormals() { } public void RecalculateBounds() { } public Vector2[] uv { get; set; } = new Vector2[0]; public Vector3[] vertices { get; set; } = new Vector3[0]; public int[] triangles { get; set; } = new int[0]; public Color[] colors { get; set; } = new Color[0]; public Bounds bounds { get; set; } }
    public class AnimationClip : Object
    {
        public float length { get; set; } public bool legacy { get; set; } public WrapMode wrapMode { get; set; } public float frameRate { get; set; } = 30;
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
        public void AddEvent(AnimationEvent e) => events = events.Append(e).OrderBy(x => x.time).ToArray();
        internal readonly List<(string path, AnimationCurve curve)> activeCurves = new List<(string, AnimationCurve)>();
        /// <summary>Of the curves a clip holds, a GameObject's m_IsActive: while the clip plays, the object at the path below the animator is active where the curve is above one half.</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            if (type == typeof(GameObject) && propertyName == "m_IsActive") activeCurves.Add((relativePath, curve));
        }
    }
    /// <summary>A clip's event: at its time the engine calls the named method, with the parameter of the type it takes, on the animator's object.</summary>
    public class AnimationEvent
    {
        public string functionName, stringParameter;
        public float time, floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
        public SendMessageOptions messageOptions;
    }
    /// <summary>The states a controller's triggers lead to are not read: the host registers the clip that a trigger plays.</summary>
    public class RuntimeAnimatorController : Object
    {
        internal readonly Dictionary<string, AnimationClip> triggers = new Dictionary<string, AnimationClip>();
        public AnimationClip[] animationClips => triggers.Values.ToArray();
        /// <summary>Host API: the state an animator enters when it starts and after a trigger's clip (null: an unnamed one at the start; a clip's state is kept).</summary>
        public string defaultState;
        /// <summary>Host API: the clip the default state plays when the animator starts (null: none).</summary>
        public AnimationClip defaultClip;
        /// <summary>Host API: the trigger plays this clip.</summary>
        public void RegisterClip(string trigger, AnimationClip clip) => triggers[trigger] = clip;
    }
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> map = new Dictionary<string, AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController c) { runtimeAnimatorController = c; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        /// <summary>
        /// An unset name gives null here. Unity gives the original clip of that name when no
        /// override is set.
        /// </summary>
        public AnimationClip this[string name] { get => map.TryGetValue(name, out var c) ? c : null; set => map[name] = value; }
        public AnimationClip this[AnimationClip clip] { get => this[clip.name]; set => this[clip.name] = value; }
    }

    public class ResourceRequest : AsyncOperation { public Object asset { get; internal set; } }

    /// <summary>Reads files under resources/ (setting RESOURCES_PATH, or the nearest resources/ folder above the current or program directory).</summary>
    public static class Resources
    {
        static string root; static bool rootSought;
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        public static string Root
        {
            get
            {
                if (rootSought) return root;
                rootSought = true;
                root = Environment.GetEnvironmentVariable("RESOURCES_PATH");
                if (!string.IsNullOrEmpty(root)) return root = Path.GetFullPath(root);
                foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                        if (Directory.Exists(Path.Combine(d.FullName, "resources"))) return root = Path.Combine(d.FullName, "resources");
                return root = null;
            }
            set { root = value; rootSought = true; cache.Clear(); }
        }

        internal static void ClearCache() => cache.Clear();

        static readonly Dictionary<string, (string child, Type[] components)> prefabs = new Dictionary<string, (string, Type[])>();
        /// <summary>What a prefab the game loads by path must carry (prefab content is not written): its blank stand-in gets these components.</summary>
        public static void RegisterPrefab(string path, params Type[] components) => RegisterPrefab(path, null, components);
        /// <summary>The same, on the child at childPath (a path of names) of the blank stand-in.</summary>
        public static void RegisterPrefab(string path, string childPath, params Type[] components) { prefabs[path] = (childPath, components); cache.Clear(); }
        internal static string FindFile(string path)
        {
            if (Root == null || string.IsNullOrEmpty(path)) return null;
            var full = Path.Combine(Root, path.Replace('\\', '/'));
            if (File.Exists(full)) return full;
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var stem = Path.GetFileName(full);
            return Directory.EnumerateFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta")).OrderBy(f => f).FirstOrDefault();
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        static readonly List<string> pictureFolders = new List<string>();
        /// <summary>The folders that hold the game's pictures (asset import settings are not written): a load there that names no type is a texture, as a picture's main asset is.</summary>
        public static void RegisterPictureFolder(string folder) { if (!pictureFolders.Contains(folder)) pictureFolders.Add(folder); cache.Clear(); }

        public static Object Load(string path, Type type)
        {
            if (type == typeof(Object) && path != null && pictureFolders.Any(path.StartsWith)) type = typeof(Texture2D);
            if (cache.TryGetValue((path, type), out var c) && c) return c;
            Object r;
            var file = type.IsAssignableFrom(typeof(TextAsset)) || type.IsAssignableFrom(typeof(Texture2D)) ? FindFile(path) : null;
            // A prefab is one asset, whether it is loaded untyped or as a GameObject.
            if (file == null && (type == typeof(Object) || type == typeof(GameObject))
                && cache.TryGetValue((path, type == typeof(Object) ? typeof(GameObject) : typeof(Object)), out var same) && same is GameObject)
                return cache[(path, type)] = same;
            // A picture file is a texture asset; other files are text assets.
            if (file != null && (file.EndsWith(".png") || file.EndsWith(".jpg")) && type.IsAssignableFrom(typeof(Texture2D)))
            { var tex = new Texture2D(1, 1) { name = Path.GetFileNameWithoutExtension(file) }; tex.LoadImage(File.ReadAllBytes(file)); r = tex; }
            else if (file != null && type.IsAssignableFrom(typeof(TextAsset))) r = new TextAsset(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file));
            else r = Blank(type, Path.GetFileName(path ?? ""));
            if (r is GameObject g && path != null && prefabs.TryGetValue(path, out var p))
                foreach (var t in p.components) (p.child == null ? g : g.transform.Find(p.child).gameObject).AddComponent(t);
            if (r == null) Debug.LogWarning("Resources.Load: no file for '" + path + "'");
            else cache[(path, type)] = r;
            return r;
        }

        /// <summary>
        /// Unity's Resources.Load returns null when no asset exists. Here a missing object,
        /// component, sprite, texture, audio clip, material or scriptable object becomes a blank
        /// placeholder. Only text assets and types without a parameterless constructor give null.
        /// </summary>
        internal static Object Blank(Type type, string name)
        {
            if (type == typeof(Object) || type == typeof(GameObject)) return new GameObject(name, true) { placeholder = true };
            if (typeof(Component).IsAssignableFrom(type)) return new GameObject(name, true) { placeholder = true }.GetComponent(type);
            if (type == typeof(Sprite)) return Sprite.Blank(name);
            if (type == typeof(Texture) || type == typeof(Texture2D)) return new Texture2D(1, 1) { name = name };
            if (type == typeof(AudioClip)) return AudioClip.Create(name, 1, 1, 44100, false);
            if (type == typeof(Material)) return new Material((Shader)null) { name = name };
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) { var s = ScriptableObject.CreateInstance(type); s.name = name; return s; }
            if (type == typeof(TextAsset) || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
            var o = (Object)Activator.CreateInstance(type); o.name = name; return o;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).OfType<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type type)
        {
            // A sprite sheet that is not in resources/ is a blank placeholder sheet of one sprite.
            if (type == typeof(Sprite)) return new Object[] { Sprite.Blank() };
            // Only text assets are listed. Other types give an empty array, and pictures are
            // returned as text assets rather than textures as in Unity.
            if (Root == null || !type.IsAssignableFrom(typeof(TextAsset))) return new Object[0];
            var dir = Path.Combine(Root, path ?? "");
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f)
                .Select(f => (Object)new TextAsset(File.ReadAllBytes(f), Path.GetFileNameWithoutExtension(f))).ToArray();
        }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        /// <summary>
        /// The asset is loaded during this call rather than in the background as in Unity.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest { asset = Load(path, type) };
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
        public static void UnloadAsset(Object o) { }
    }

    public class AssetBundleRequest : AsyncOperation { public Object asset { get; internal set; } public Object[] allAssets => new[] { asset }; }
    public class AssetBundleCreateRequest : AsyncOperation { public AssetBundle assetBundle { get; internal set; } }

    /// <summary>A bundle's assets are looked up by name under resources/ like Resources.Load.</summary>
    public class AssetBundle : Object
    {
        static string Key(string n) { n = n.Replace('\\', '/'); var e = Path.GetExtension(n); return e.Length > 0 ? n.Substring(0, n.Length - e.Length) : n; }
        public Object mainAsset => null;
        public bool isStreamedSceneAssetBundle => false;
        /// <summary>
        /// Unity returns null for a missing or unreadable file. This always returns a bundle named
        /// after the file and never reads it.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) => new AssetBundle { name = Path.GetFileNameWithoutExtension(path) };
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
        public static AssetBundle LoadFromMemory(byte[] data) => new AssetBundle();
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] data) => new AssetBundleCreateRequest { assetBundle = new AssetBundle() };
        public bool Contains(string name) => Resources.FindFile(Key(name)) != null;
        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public Object LoadAsset(string name, Type type) => Resources.Load(Key(name), type);
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));
        public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest { asset = LoadAsset(name, type) };
        /// <summary>
        /// These three always give empty arrays, whatever the bundle's assets are. Unity lists its
        /// contents.
        /// </summary>
        public T[] LoadAllAssets<T>() where T : Object => new T[0];
        public Object[] LoadAllAssets() => new Object[0];
        public string[] GetAllAssetNames() => new string[0];
        public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
    }

    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string name, string value) => fields.Add(new KeyValuePair<string, string>(name, value));
        public void AddField(string name, int value) => AddField(name, value.ToString());
        public byte[] data => System.Text.Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
    }

    /// <summary>Reads file:// URLs and calls HTTP only on this machine (127.0.0.1 / localhost); any other address fails with an error.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        volatile bool done;
        byte[] data = new byte[0];
        public string url { get; }
        public string error { get; private set; }
        public bool isDone => done;
        public float progress => done ? 1f : 0f;
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out var u)) { Finish(null, "Invalid URL: '" + url + "'"); return; }
            if (u.IsFile) { if (File.Exists(u.LocalPath)) Finish(File.ReadAllBytes(u.LocalPath), null); else Finish(null, "Couldn't open file " + u.LocalPath); return; }
            if (!u.IsLoopback) { Finish(null, "Cannot resolve destination host (the stand-in calls only this machine)"); return; }
            Task.Run(async () =>
            {
                try
                {
                    var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, u);
                    if (postData != null) req.Content = new ByteArrayContent(postData);
                    if (headers != null) foreach (var h in headers) if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value)) req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    var res = await http.SendAsync(req);
                    foreach (var h in res.Headers.Concat(res.Content.Headers)) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    Finish(await res.Content.ReadAsByteArrayAsync(), res.IsSuccessStatusCode ? null : (int)res.StatusCode + " " + res.ReasonPhrase);
                }
                catch (Exception e) { Finish(null, e.Message); }
            });
        }
        void Finish(byte[] d, string err) { data = d ?? new byte[0]; error = err; done = true; }
        public override bool keepWaiting => !done;
        public byte[] bytes => data;
        public string text => System.Text.Encoding.UTF8.GetString(data);
        public Texture2D texture { get { var t = new Texture2D(1, 1); t.LoadImage(data); return t; } }
        /// <summary>
        /// The downloaded bytes are not read. Any request without an error yields an empty bundle
        /// named after the URL.
        /// </summary>
        public AssetBundle assetBundle => error == null ? new AssetBundle { name = Path.GetFileNameWithoutExtension(url) } : null;
        /// <summary>
        /// The version and crc are ignored and nothing is cached: this is a plain download.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc = 0) => new WWW(url);
        /// <summary>
        /// Spaces become %20 here, while Unity's EscapeURL writes them as +.
        /// </summary>
        public static string EscapeURL(string s) => Uri.EscapeDataString(s);
        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s);
        public void Dispose() { }
    }
}
