// Stand-in for the Unity engine (UnityEngine): cameras, renderers and other scene components.
// Nothing is drawn: renderers hold their values, cameras do the engine's projection maths.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0);
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public int eventMask { get; set; } = -1;
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        float mAspect = -1;
        public float aspect { get => mAspect > 0 ? mAspect : pixelRect.height > 0 ? pixelRect.width / pixelRect.height : 1; set => mAspect = value; }

        /// <summary>
        /// With no camera tagged MainCamera, this falls back to the first enabled camera; Unity
        /// returns null.
        /// </summary>
        public static Camera main => allCameras.FirstOrDefault(c => c.tag == "MainCamera") ?? allCameras.FirstOrDefault();
        public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray();

        float HalfHeightAt(float z) => orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float hh = orthographic ? orthographicSize : p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (hh == 0) return new Vector3(0.5f, 0.5f, p.z);
            return new Vector3(0.5f + p.x / (hh * aspect) * 0.5f, 0.5f + p.y / hh * 0.5f, p.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float hh = HalfHeightAt(v.z);
            var p = new Vector3((v.x - 0.5f) * 2f * hh * aspect, (v.y - 0.5f) * 2f * hh, v.z);
            return transform.position + transform.rotation * p;
        }
        public Vector3 ViewportToScreenPoint(Vector3 v) { Rect r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
        public Vector3 ScreenToViewportPoint(Vector3 s) { Rect r = pixelRect; return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z); }
        public Vector3 WorldToScreenPoint(Vector3 w) => ViewportToScreenPoint(WorldToViewportPoint(w));
        public Ray ViewportPointToRay(Vector3 v)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return orthographic ? new Ray(near, transform.forward) : new Ray(near, near - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(ScreenToViewportPoint(s));
    }



    public class Renderer : Component
    {
        bool mEnabled = true;
        internal Material[] mSharedMaterials = new Material[0];
        public bool enabled { get => mEnabled; set => mEnabled = value; }
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; }

        public Material sharedMaterial
        {
            get => mSharedMaterials.Length > 0 ? mSharedMaterials[0] : null;
            set { if (mSharedMaterials.Length == 0) mSharedMaterials = new Material[1]; mSharedMaterials[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])mSharedMaterials.Clone(); set => mSharedMaterials = (Material[])(value ?? new Material[0]).Clone(); }
        readonly HashSet<Material> mOwned = new HashSet<Material>();
        /// <summary>The renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                Material m = sharedMaterial;
                if (m == null || mOwned.Contains(m)) return m;
                m = new Material(m);
                mOwned.Add(m);
                sharedMaterial = m;
                return m;
            }
            set { sharedMaterial = value; if (value != null) mOwned.Add(value); }
        }
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < mSharedMaterials.Length; i++)
                    if (mSharedMaterials[i] != null && !mOwned.Contains(mSharedMaterials[i]))
                    { mSharedMaterials[i] = new Material(mSharedMaterials[i]); mOwned.Add(mSharedMaterials[i]); }
                return (Material[])mSharedMaterials.Clone();
            }
            set { sharedMaterials = value; foreach (Material m in mSharedMaterials) if (m != null) mOwned.Add(m); }
        }

        internal virtual Bounds LocalBounds =>
            GetComponent<TextMesh>()?.TextBounds ?? GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? new Bounds(Vector3.zero, Vector3.zero);

        /// <summary>World bounds of the local bounds through the object's matrix.</summary>
        public Bounds bounds => transform.TransformBounds(LocalBounds);
    }

    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Bounds localBounds { get; set; }
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : localBounds;
    }


    public class MeshFilter : Component
    {
        Mesh mMesh;
        bool mOwned;
        public Mesh sharedMesh { get => mMesh; set { mMesh = value; mOwned = false; } }
        public Mesh mesh
        {
            get { if (mMesh != null && !mOwned) { mMesh = Object.Instantiate(mMesh); mOwned = true; } return mMesh; }
            set { mMesh = value; mOwned = true; }
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Font : Object
    {
        public Material material { get; set; } = new Material((Shader)null);
    }

    /// <summary>A 3D text; its renderer's bounds follow the text (a character is characterSize × fontSize/10 wide).</summary>
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1;
        public float lineSpacing { get; set; } = 1;
        public bool richText { get; set; } = true;
        public FontStyle fontStyle { get; set; }
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public Color color { get; set; } = Color.white;

        internal Bounds TextBounds
        {
            get
            {
                // Rich-text tags are markup, not drawn characters.
                string shown = richText ? System.Text.RegularExpressions.Regex.Replace(text ?? "", "<[^>]*>", "") : text ?? "";
                string[] lines = shown.Split('\n');
                // A fontSize of 0, which Unity reads as the font's own default size, is taken as
                // 13 here.
                float unit = characterSize * (fontSize > 0 ? fontSize : 13) / 10f;
                // The width is estimated as 0.6 unit per character of the longest line, not
                // measured from the font's glyphs as Unity does.
                float w = lines.Max(l => l.Length) * unit * 0.6f, h = lines.Length * unit * lineSpacing;
                int col = (int)anchor % 3, row = (int)anchor / 3;
                float cx = col == 0 ? w / 2 : col == 1 ? 0 : -w / 2, cy = row == 0 ? -h / 2 : row == 1 ? 0 : h / 2;
                return new Bounds(new Vector3(cx, cy, 0), new Vector3(w, h, 0));
            }
        }
    }

    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1;
        public float range { get; set; } = 10;
        public LightShadows shadows { get; set; }
        public int cullingMask { get; set; } = -1;
    }


    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        /// <summary>
        /// The Draw methods do nothing, whereas Unity draws gizmos in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawSphere(Vector3 c, float r) { }
        public static void DrawWireSphere(Vector3 c, float r) { }
        public static void DrawRay(Vector3 f, Vector3 d) { }
    }

    /// <summary>A particle system: it only keeps whether it plays and emits.</summary>
    public class ParticleSystem : Component
    {
        bool mPlaying, mEmitting;
        public bool isPlaying => mPlaying;
        public bool isEmitting => mEmitting;
        public bool isPaused { get; private set; }
        /// <summary>
        /// No particles are ever emitted, so this stays 0, unlike Unity.
        /// </summary>
        public int particleCount { get; private set; }
        /// <summary>
        /// The time is never advanced, whereas Unity moves it forward while the system plays.
        /// </summary>
        public float time { get; set; }
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        /// <summary>
        /// Each access returns a new struct with its own fields, so values set on it are lost;
        /// Unity's modules write through to the system.
        /// </summary>
        public ShapeModule shape => new ShapeModule();
        internal float mDuration = 1, mSimulationSpeed = 1, mStartLifetime = 1, mStartSpeed = 1, mStartSize = 1;
        internal bool mLoop = true, mEmissionEnabled = true, mPlayOnAwake = true;
        internal Color mStartColor = Color.white;
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) { p.mPlaying = true; p.mEmitting = true; p.isPaused = false; } }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) { p.mPlaying = false; p.mEmitting = false; } }
        public void Stop(bool withChildren, ParticleSystemStopBehavior b) { Stop(withChildren); if (b == ParticleSystemStopBehavior.StopEmittingAndClear) Clear(withChildren); }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.isPaused = true; }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.particleCount = 0; }
        /// <summary>
        /// This checks only this system. Unity's IsAlive() also checks children, and counts a
        /// stopped system with living particles as alive.
        /// </summary>
        public bool IsAlive() => mPlaying;
        public bool IsAlive(bool withChildren) => Systems(withChildren).Any(p => p.mPlaying);
        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public struct MainModule
        {
            readonly ParticleSystem mSystem;
            internal MainModule(ParticleSystem s) { mSystem = s; }
            public float duration { get => mSystem.mDuration; set => mSystem.mDuration = value; }
            public bool loop { get => mSystem.mLoop; set => mSystem.mLoop = value; }
            public bool playOnAwake { get => mSystem.mPlayOnAwake; set => mSystem.mPlayOnAwake = value; }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem mSystem;
            internal EmissionModule(ParticleSystem s) { mSystem = s; }
            public bool enabled { get => mSystem.mEmissionEnabled; set => mSystem.mEmissionEnabled = value; }
        }
        public struct ShapeModule { public bool enabled { get; set; } public float radius { get; set; } }
        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public MinMaxCurve(float c) { constant = c; }
            public static implicit operator MinMaxCurve(float c) => new MinMaxCurve(c);
        }
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color c) { color = c; }
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
}
