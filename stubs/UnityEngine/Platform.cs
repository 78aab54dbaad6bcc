// Stand-in for the Unity engine (UnityEngine): Social signs a local player in; the Android JNI
// classes record and log the calls made on them (there is no Java side here).
using System;
using System.Collections.Generic;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser { string userName { get; } string id { get; } bool authenticated { get; } void Authenticate(Action<bool> callback); }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        sealed class LocalUser : ILocalUser
        {
            public string userName => Environment.UserName;
            public string id => "local";
            public bool authenticated { get; private set; }
            public void Authenticate(Action<bool> callback) { authenticated = true; callback?.Invoke(true); }
        }
        public static ILocalUser localUser { get; } = new LocalUser();
        public static void ShowLeaderboardUI() { }
    }

    /// <summary>A Java object: it records and logs the calls made on it.</summary>
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Every call made on any Java object or class, as "Class.method".</summary>
        public static readonly List<string> calls = new List<string>();
        public string className { get; }
        public AndroidJavaObject(string iClassName, params object[] args) { className = iClassName; Record(iClassName + ".<init>"); }
        public void Call(string method, params object[] args) => Record(className + "." + method);
        public T Call<T>(string method, params object[] args) { Record(className + "." + method); return Result<T>(method); }
        public void CallStatic(string method, params object[] args) => Record(className + "." + method);
        public T CallStatic<T>(string method, params object[] args) { Record(className + "." + method); return Result<T>(method); }
        static void Record(string iCall) { calls.Add(iCall); Debug.Log("AndroidJNI: call " + iCall); }
        public T Get<T>(string field) => Result<T>(field);
        public T GetStatic<T>(string field) => Result<T>(field);
        T Result<T>(string member)
        {
            if (typeof(T) == typeof(string)) return (T)(object)(className + "." + member);
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)new AndroidJavaObject(className + "." + member);
            return default;
        }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string iClassName) : base(iClassName) { }
    }
}
