// Stand-in for the Unity engine (UnityEngine): the object model (Object, GameObject, Component,
// Behaviour, MonoBehaviour, ScriptableObject) with the engine's lifecycle, cloning and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int sNextId = 1;
        readonly int mInstanceId = sNextId++;
        internal bool mDestroyed;
        string mName = "";

        /// <summary>A component's name is its GameObject's, as in the engine.</summary>
        public string name
        {
            get => this is Component c && c.mGameObject != null ? c.mGameObject.name : mName;
            set { if (this is Component c && c.mGameObject != null) c.mGameObject.name = value; else mName = value ?? ""; }
        }
        public int GetInstanceID() => mInstanceId;
        /// <summary>
        /// Uses the short type name, so a GameObject named Player prints "Player (GameObject)";
        /// Unity prints the full type name, "Player (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";
        public override bool Equals(object o) => o is Object other ? other.mInstanceId == mInstanceId : o == null && mDestroyed;
        public override int GetHashCode() => mInstanceId;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.mDestroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static T Instantiate<T>(T original) where T : Object => (T)Clone.Instantiate(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone.Instantiate(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Clone.Instantiate(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone.Instantiate(original, null, false, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Clone.Instantiate(original, parent, false, (position, rotation));
        public static Object Instantiate(Object original) => Clone.Instantiate(original, null, false, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Clone.Instantiate(original, null, false, (position, rotation));

        /// <summary>Destroys at the end of the frame, as the engine does.</summary>
        public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.sPendingDestroy.Add(obj); }
        /// <summary>
        /// The delay t is ignored and the object is queued for the end of the frame just as
        /// Destroy(obj) does, while Unity waits t seconds first.
        /// </summary>
        public static void Destroy(Object obj, float t) { Destroy(obj); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }
        public static void DestroyImmediate(Object obj, bool allowAssets) { DestroyImmediate(obj); }
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        /// <summary>
        /// Only components on active scene GameObjects are searched, so
        /// FindObjectsOfType&lt;GameObject&gt;() gives an empty array here, unlike Unity, which
        /// returns the active GameObjects themselves.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.sSceneObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.mComponents).OfType<T>().ToArray();
    }


    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal bool mActiveSelf = true;
        /// <summary>True for a prefab held by Resources: it lives outside the scene and gets no callbacks.</summary>
        internal bool mIsAsset;
        Transform mTransform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            mIsAsset = Resources.sLoadingAsset;
            mTransform = new Transform();
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
            if (!mIsAsset) Engine.sSceneObjects.Add(this);
            if (components != null) foreach (Type t in components) AddComponent(t);
        }

        public Transform transform => mTransform;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeInHierarchy => !mDestroyed && mActiveSelf && (mTransform.parent == null || mTransform.parent.gameObject.activeInHierarchy);
        public bool active { get => activeInHierarchy; set => SetActive(value); }
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (mActiveSelf == value) return;
            var before = Lifecycle.Collect(this);
            mActiveSelf = value;
            Lifecycle.Refresh(before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (t == typeof(Transform)) return mTransform;
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(t);
            c.mGameObject = this;
            mComponents.Add(c);
            c.OnAdded();
            Lifecycle.Added(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => mComponents.FirstOrDefault(c => !c.mDestroyed && t.IsInstanceOfType(c));
        public Component GetComponent(string t) => mComponents.FirstOrDefault(c => !c.mDestroyed && c.GetType().Name == t);
        public T[] GetComponents<T>() => mComponents.Where(c => !c.mDestroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => mTransform.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => mTransform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => mTransform.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => mTransform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => mTransform.GetComponentInParent<T>();

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split('/');
                foreach (GameObject root in Engine.sSceneObjects.Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    Transform t = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1) return root;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Engine.sSceneObjects.FirstOrDefault(g => !g.mDestroyed && g.name == name && g.activeInHierarchy);
        }

    }


    public class Component : Object
    {
        internal GameObject mGameObject;
        public GameObject gameObject => mGameObject;
        public Transform transform => mGameObject?.transform;
        public string tag { get => mGameObject.tag; set => mGameObject.tag = value; }
        public bool CompareTag(string t) => mGameObject.CompareTag(t);
        internal virtual void OnAdded() { }
        public T GetComponent<T>() => mGameObject.GetComponent<T>();
        public Component GetComponent(Type t) => mGameObject.GetComponent(t);
        public T[] GetComponents<T>() => mGameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public Component GetComponentInChildren(Type t, bool includeInactive) =>
            GetComponentsInChildren<Component>(includeInactive).FirstOrDefault(c => t.IsInstanceOfType(c));
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                result.AddRange(t.gameObject.GetComponents<T>());
                foreach (Transform c in t.mChildren.ToArray()) Walk(c);
            }
            Walk(transform);
            return result.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null && !c.Equals(null)) return c;
            }
            return default;
        }
        public void SendMessage(string method) => SendMessage(method, null);
        /// <summary>
        /// A component without the method is skipped silently; with its default
        /// SendMessageOptions.RequireReceiver, Unity logs an error when no component on the
        /// GameObject has the method.
        /// </summary>
        public void SendMessage(string method, object value)
        {
            foreach (Component c in mGameObject.mComponents.ToArray())
                Lifecycle.CallByName(c, method, value);
        }
    }

    public class Behaviour : Component
    {
        bool mEnabled = true;
        public bool enabled
        {
            get => mEnabled;
            set
            {
                if (mEnabled == value) return;
                var before = Lifecycle.Collect(mGameObject);
                mEnabled = value;
                Lifecycle.Refresh(before);
            }
        }
        public bool isActiveAndEnabled => mEnabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool mAwoken, mStarted, mEnabledCalled;
        /// <summary>
        /// The method is called at once and time is ignored, while Unity calls it after time
        /// seconds.
        /// </summary>
        public void Invoke(string method, float time) => Lifecycle.CallByName(this, method, null);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type t)
        {
            var so = (ScriptableObject)Activator.CreateInstance(t);
            Lifecycle.CallByName(so, "Awake", null);
            Lifecycle.CallByName(so, "OnEnable", null);
            return so;
        }
    }

    /// <summary>Calls the magic methods of behaviours found by reflection, as the engine does.</summary>
    internal static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> sMethods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type t, string name)
        {
            if (sMethods.TryGetValue((t, name), out MethodInfo m)) return m;
            for (Type c = t; c != null && m == null && c != typeof(MonoBehaviour); c = c.BaseType)
                m = c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod);
            sMethods[(t, name)] = m;
            return m;
        }

        internal static bool Has(object o, string name) => Find(o.GetType(), name) != null;

        internal static void CallByName(object o, string name, object arg)
        {
            MethodInfo m = Find(o.GetType(), name);
            if (m == null) return;
            try
            {
                m.Invoke(o, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static bool Live(MonoBehaviour b) => b.enabled && b.gameObject.activeInHierarchy && !b.mDestroyed;

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour b && !c.mGameObject.mIsAsset)
            {
                Engine.sBehaviours.Add(b);
                if (c.mGameObject.activeInHierarchy) Wake(b);
            }
        }

        static void Wake(MonoBehaviour b)
        {
            if (!b.mAwoken && b.gameObject.activeInHierarchy)
            {
                b.mAwoken = true;
                CallByName(b, "Awake", null);
            }
            if (!b.mEnabledCalled && Live(b))
            {
                b.mEnabledCalled = true;
                CallByName(b, "OnEnable", null);
            }
        }

        /// <summary>Behaviours under a GameObject, with their state before a change.</summary>
        internal static List<MonoBehaviour> Collect(GameObject go)
        {
            if (go == null || go.mIsAsset) return new List<MonoBehaviour>();
            return go.transform.GetComponentsInChildren<MonoBehaviour>(true).ToList();
        }

        internal static void Refresh(List<MonoBehaviour> behaviours)
        {
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.mDestroyed) continue;
                if (Live(b)) Wake(b);
                else if (b.mEnabledCalled)
                {
                    b.mEnabledCalled = false;
                    CallByName(b, "OnDisable", null);
                }
            }
        }

        internal static void Destroyed(MonoBehaviour b)
        {
            if (b.mEnabledCalled)
            {
                b.mEnabledCalled = false;
                CallByName(b, "OnDisable", null);
            }
            if (b.mAwoken) CallByName(b, "OnDestroy", null);
        }
    }

    /// <summary>Deep clone of an object, its hierarchy and components, remapping references inside the clone.</summary>
    internal static class Clone
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, (Vector3, Quaternion)? pose)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var map0 = new Dictionary<object, object>();
                var copy = (Object)CopyObject(original, map0, new HashSet<object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            bool wasLoading = Resources.sLoadingAsset;
            Resources.sLoadingAsset = true; // build silently, wake once complete
            GameObject clone;
            try
            {
                clone = CloneHierarchy(srcGo, map);
                foreach (KeyValuePair<object, object> kv in map.ToList())
                    if (kv.Key is Component sc) CopyFields(sc, kv.Value, map);
            }
            finally { Resources.sLoadingAsset = wasLoading; }
            clone.name = srcGo.name + "(Clone)";
            Transform ct = clone.transform;
            if (pose.HasValue)
            {
                ct.localPosition = pose.Value.Item1; ct.localRotation = pose.Value.Item2;
                if (parent != null) ct.SetParent(parent, true);
            }
            else if (parent != null)
            {
                ct.SetParent(parent, worldStays);
            }
            if (!wasLoading)
            {
                var all = new List<GameObject>();
                void Walk(Transform t) { all.Add(t.gameObject); foreach (Transform c in t.mChildren) Walk(c); }
                Walk(ct);
                foreach (GameObject g in all)
                {
                    g.mIsAsset = false;
                    Engine.sSceneObjects.Add(g);
                }
                foreach (GameObject g in all)
                    foreach (Component c in g.mComponents.ToArray()) Lifecycle.Added(c);
            }
            return original is Component oc ? (Object)map[oc] : clone;
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            go.mActiveSelf = src.mActiveSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.mComponents)
            {
                if (c is Transform || c.mDestroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType());
                nc.mGameObject = go;
                nc.name = c.name;
                go.mComponents.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in src.transform.mChildren)
            {
                GameObject cc = CloneHierarchy(child.gameObject, map);
                cc.transform.mParent = go.transform;
                go.transform.mChildren.Add(cc.transform);
            }
            return go;
        }

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType) &&
            (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);

        internal static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (Type c = t; c != null && c != typeof(Object) && c != typeof(object); c = c.BaseType)
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                bool engine = f.DeclaringType.Assembly == typeof(Object).Assembly;
                if (engine && (f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(Transform) || f.DeclaringType == typeof(MonoBehaviour))) continue;
                if (!engine && !IsSerialized(f)) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), map, new HashSet<object>()));
            }
        }

        internal static object CopyValue(object v, Dictionary<object, object> map, HashSet<object> seen)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out object m) ? m : o;
                case string _: return v;
                case Array a:
                {
                    Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, seen), i);
                    return na;
                }
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                {
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in l) nl.Add(CopyValue(e, map, seen));
                    return nl;
                }
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (t.IsValueType || t.IsSerializable || t.GetCustomAttribute<SerializableAttribute>() != null)
            {
                if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return v;
                if (!t.IsValueType && !seen.Add(v)) return v;
                return CopyObject(v, map, seen);
            }
            return v;
        }

        static object CopyObject(object src, Dictionary<object, object> map, HashSet<object> seen)
        {
            Type t = src.GetType();
            object dst = t.IsValueType ? src : Activator.CreateInstance(t, true);
            if (src is Object so && dst is Object dobj) dobj.name = so.name;
            foreach (FieldInfo f in Fields(t))
                if (IsSerialized(f) || t.IsValueType || f.DeclaringType.Assembly == typeof(Object).Assembly)
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, seen));
            return dst;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
        public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
    }
}
