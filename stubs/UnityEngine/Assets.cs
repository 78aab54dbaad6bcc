// Stand-in for the Unity engine (UnityEngine): assets (meshes, materials, textures, text, audio,
// animation) as plain objects holding their values; animations only keep their state and time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] mVertices = new Vector3[0];
        public Vector3[] vertices { get => (Vector3[])mVertices.Clone(); set { mVertices = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector2[] uv3 { get; set; } = new Vector2[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        Color[] mColors = new Color[0];
        public Color[] colors { get => (Color[])mColors.Clone(); set => mColors = (Color[])(value ?? new Color[0]).Clone(); }
        public int vertexCount => mVertices.Length;
        public Bounds bounds { get; set; }
        public void RecalculateBounds()
        {
            if (mVertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(mVertices[0], Vector3.zero);
            foreach (Vector3 v in mVertices) b.Encapsulate(v);
            bounds = b;
        }
        public void Clear() { Clear(true); }
        public void Clear(bool keepVertexLayout) { mVertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; normals = new Vector3[0]; mColors = new Color[0]; bounds = new Bounds(); }

        /// <summary>Reads the plain mesh file: lines "v x y z", "uv u v", "c r g b a", "f i j k".</summary>
        internal static Mesh Parse(string text, string name)
        {
            var v = new List<Vector3>(); var uv = new List<Vector2>(); var c = new List<Color>(); var t = new List<int>();
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            foreach (string raw in text.Split('\n'))
            {
                string[] p = raw.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 0 || p[0].StartsWith("#")) continue;
                float F(int i) => float.Parse(p[i], ci);
                switch (p[0])
                {
                    case "v": v.Add(new Vector3(F(1), F(2), F(3))); break;
                    case "uv": uv.Add(new Vector2(F(1), F(2))); break;
                    case "c": c.Add(new Color(F(1), F(2), F(3), p.Length > 4 ? F(4) : 1)); break;
                    // Indices go into triangles as written, counting from 0. A face line may hold
                    // any number of them, and nothing checks that each one names a vertex.
                    case "f": t.AddRange(p.Skip(1).Select(x => int.Parse(x, ci))); break;
                }
            }
            return new Mesh { name = name, vertices = v.ToArray(), uv = uv.ToArray(), colors = c.ToArray(), triangles = t.ToArray() };
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader that carries that name. Unity's Shader.Find returns null for
        /// a shader it cannot find, so a null check after this call never fires here.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public int renderQueue { get; set; } = 2000;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> mProperties = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Material(Shader iShader) { shader = iShader; name = iShader?.name ?? ""; }
        public Material(Material iSource)
        {
            shader = iSource.shader; renderQueue = iSource.renderQueue; name = iSource.name;
            foreach (KeyValuePair<string, object> kv in iSource.mProperties) mProperties[kv.Key] = kv.Value;
        }
        public Material() { }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        T Get<T>(string n, T d) => mProperties.TryGetValue(n, out object v) && v is T t ? t : d;
        public void SetColor(string n, Color c) => mProperties[n] = c;
        public Color GetColor(string n) => Get(n, Color.white);
        public void SetFloat(string n, float f) => mProperties[n] = f;
        public float GetFloat(string n) => Get(n, 0f);
        public void SetInt(string n, int i) => mProperties[n] = (float)i;
        public int GetInt(string n) => (int)Get(n, 0f);
        public void SetVector(string n, Vector4 v) => mProperties[n] = v;
        public void SetTexture(string n, Texture t) => mProperties[n] = t;
        public Texture GetTexture(string n) => Get<Texture>(n, null);
    }

    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] mPixels;
        public Texture2D(int w, int h) { width = w; height = h; mPixels = new Color[w * h]; }
        /// <summary>
        /// The format argument is dropped, and format reads RGBA32 for every texture. Unity keeps
        /// the format the texture was made with.
        /// </summary>
        public Texture2D(int w, int h, TextureFormat f, bool mipmap) : this(w, h) { }
        public TextureFormat format => TextureFormat.RGBA32;
        public void Apply() { }
        public void Apply(bool mip) { }
        /// <summary>
        /// This gives an empty array, where Unity returns the texture encoded as PNG bytes. Apply
        /// above likewise does nothing.
        /// </summary>
        public byte[] EncodeToPNG() => new byte[0];

        /// <summary>Takes the size from a PNG header; a blank placeholder is 256×256.</summary>
        internal void ReadSize(byte[] data)
        {
            if (data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            }
            else { width = 256; height = 256; }
            mPixels = new Color[width * height];
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        public Vector2 pivot { get; set; }
        public float pixelsPerUnit { get; set; } = 100;
        public Vector2[] vertices { get; set; } = new Vector2[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public ushort[] triangles { get; set; } = new ushort[0];
        public Bounds bounds { get; set; }
        /// <summary>A full-rect quad in units of pixelsPerUnit around the pivot (given as 0..1 of the rect).</summary>
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot)
        {
            // This always builds a four-vertex full-rect quad. Unity's default Sprite.Create
            // builds a tight mesh around the opaque pixels, so Unity's vertices and triangles can
            // differ.
            var s = new Sprite { texture = t, rect = r, pivot = new Vector2(pivot.x * r.width, pivot.y * r.height), name = t.name };
            float x0 = -s.pivot.x / s.pixelsPerUnit, y0 = -s.pivot.y / s.pixelsPerUnit, x1 = x0 + r.width / s.pixelsPerUnit, y1 = y0 + r.height / s.pixelsPerUnit;
            s.vertices = new[] { new Vector2(x0, y0), new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0) };
            s.uv = new[] { new Vector2(r.xMin / t.width, r.yMin / t.height), new Vector2(r.xMin / t.width, r.yMax / t.height), new Vector2(r.xMax / t.width, r.yMax / t.height), new Vector2(r.xMax / t.width, r.yMin / t.height) };
            s.triangles = new ushort[] { 0, 1, 2, 2, 3, 0 };
            return s;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] mBytes;
        public TextAsset(string text) { mBytes = Encoding.UTF8.GetBytes(text ?? ""); }
        public TextAsset(byte[] bytes) { mBytes = bytes; }
        public string text => Encoding.UTF8.GetString(mBytes);
        public byte[] bytes => (byte[])mBytes.Clone();
        public override string ToString() => text;
    }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1;
        public int samples { get; set; }
        public int channels { get; set; } = 1;
        public int frequency { get; set; } = 44100;
    }

    /// <summary>An audio source: it keeps what it would play (nothing is heard).</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop or Pause, and time never advances, whereas Unity stops a
        /// clip that does not loop when it reaches its end. PlayOneShot below plays nothing and
        /// leaves isPlaying as it was.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
    }


    public class AnimationClip : Object
    {
        public float length { get; set; } = 1;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    /// <summary>State of one clip on a legacy Animation: time, speed, weight; time advances each frame while enabled.</summary>
    public class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1;
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; }
        public int layer { get; set; }
        public float length => clip != null ? clip.length : 0;
        public float normalizedTime { get => length > 0 ? time / length : 0; set => time = value * length; }
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> mStates = new List<AnimationState>();
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        /// <summary>The clips this animation holds, set from its prefab.</summary>
        public AnimationClip[] clips
        {
            get => mStates.Select(s => s.clip).ToArray();
            set { mStates.Clear(); foreach (AnimationClip c in value ?? new AnimationClip[0]) AddClip(c, c.name); }
        }
        public AnimationState this[string n] => mStates.FirstOrDefault(s => s.name == n);
        public bool isPlaying => mStates.Any(s => s.enabled);
        public void AddClip(AnimationClip c, string n)
        {
            mStates.RemoveAll(s => s.name == n);
            mStates.Add(new AnimationState { clip = c, name = n, wrapMode = c != null ? c.wrapMode : WrapMode.Default });
        }
        public bool Play() => clip != null ? Play(clip.name) : mStates.Count > 0 && Play(mStates[0].name);
        public bool Play(PlayMode m) => Play();
        public bool Play(string n) => Play(n, PlayMode.StopSameLayer);
        public bool Play(string n, PlayMode m)
        {
            AnimationState s = this[n];
            if (s == null) return false;
            // Every other state stops, whatever its layer or the PlayMode, and the chosen state
            // restarts at 0 even when it is already playing. Unity's StopSameLayer stops only
            // states on the same layer and does not rewind a state that is already playing.
            foreach (AnimationState o in mStates) if (o != s) { o.enabled = false; o.weight = 0; }
            s.enabled = true; s.weight = 1; s.time = 0;
            return true;
        }
        /// <summary>
        /// There is no fade: each CrossFade switches at once, as Play does, and ignores the fade
        /// length and the mode.
        /// </summary>
        public void CrossFade(string n) => Play(n);
        public void CrossFade(string n, float fade) => Play(n);
        public void CrossFade(string n, float fade, PlayMode m) => Play(n);
        public void Blend(string n, float weight = 1, float fade = 0.3f) { AnimationState s = this[n]; if (s != null) { s.enabled = true; s.weight = weight; } }
        public void Stop() { foreach (AnimationState s in mStates) { s.enabled = false; s.time = 0; } }
        public void Stop(string n) { AnimationState s = this[n]; if (s != null) { s.enabled = false; s.time = 0; } }
        public void Rewind() { foreach (AnimationState s in mStates) s.time = 0; }
        public void Rewind(string n) { AnimationState s = this[n]; if (s != null) s.time = 0; }
        public void Sample() { }
        public IEnumerator GetEnumerator() => mStates.ToList().GetEnumerator();

        internal void Advance(float dt)
        {
            foreach (AnimationState s in mStates.Where(x => x.enabled))
            {
                s.time += dt * s.speed;
                WrapMode w = s.wrapMode == WrapMode.Default ? wrapMode : s.wrapMode;
                if (s.time >= s.length && w != WrapMode.Loop && w != WrapMode.PingPong && w != WrapMode.ClampForever)
                {
                    s.enabled = false; s.time = 0;
                }
            }
        }
    }


    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> mOverrides = new Dictionary<string, AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController c) { runtimeAnimatorController = c; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimationClip this[string n]
        {
            get => mOverrides.TryGetValue(n, out AnimationClip c) ? c : runtimeAnimatorController?.animationClips.FirstOrDefault(x => x.name == n);
            set => mOverrides[n] = value;
        }
    }

    public struct AnimatorStateInfo
    {
        internal int mHash;
        internal float mNormalizedTime, mLength;
        public float normalizedTime => mNormalizedTime;
        public float length => mLength;
        public bool loop { get; internal set; }
        public int fullPathHash => mHash;
    }


    /// <summary>An animator: it keeps its parameters and the state last asked for.</summary>
    public class Animator : Behaviour
    {
        /// <summary>
        /// Parameters are only stored, and no state machine reads them. So triggers stay set, and
        /// the state changes only through Play or CrossFade.
        /// </summary>
        readonly Dictionary<int, object> mParameters = new Dictionary<int, object>();
        int mState; float mStateTime;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1;
        public static int StringToHash(string n) { unchecked { int h = 17; foreach (char c in n ?? "") h = h * 31 + c; return h; } }
        public void SetTrigger(string n) => mParameters[StringToHash(n)] = true;
        public void SetTrigger(int id) => mParameters[id] = true;
        public void ResetTrigger(string n) => mParameters[StringToHash(n)] = false;
        public void SetBool(string n, bool v) => mParameters[StringToHash(n)] = v;
        public void SetBool(int id, bool v) => mParameters[id] = v;
        public void SetFloat(string n, float v) => mParameters[StringToHash(n)] = v;
        public void SetFloat(int id, float v) => mParameters[id] = v;
        public float GetFloat(string n) => mParameters.TryGetValue(StringToHash(n), out object v) && v is float f ? f : 0;
        public void SetInteger(string n, int v) => mParameters[StringToHash(n)] = v;
        public void SetInteger(int id, int v) => mParameters[id] = v;
        public void Play(string n) => Play(n, -1, 0);
        public void Play(string n, int layer) => Play(n, layer, 0);
        public void Play(string n, int layer, float normalizedTime) { mState = StringToHash(n); mStateTime = Math.Max(0, normalizedTime); }
        public void Play(int hash, int layer = -1, float normalizedTime = 0) { mState = hash; mStateTime = Math.Max(0, normalizedTime); }
        public void CrossFade(string n, float t) => Play(n);
        public void CrossFade(string n, float t, int layer) => Play(n);
        public void CrossFade(string n, float t, int layer, float normalizedTime) => Play(n, layer, normalizedTime);
        public void Update(float dt) { mStateTime += dt * speed; }
        /// <summary>
        /// Length is always 1, and normalizedTime is the start value plus the seconds passed to
        /// Update times speed. For example, at speed 1 it goes from 0 to 1 in one second, whatever
        /// clip the state plays, where Unity uses that clip's length.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { mHash = mState, mNormalizedTime = mStateTime, mLength = 1 };
    }

    public class Avatar : Object { }
}

namespace UnityEngine.Audio
{
    /// <summary>The namespace's mixer; the game names the namespace only.</summary>
    public class AudioMixer : Object { }
}
