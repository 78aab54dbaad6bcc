// Stand-in for the Unity engine (UnityEngine.Networking): UnityWebRequest doing real HTTP with
// HttpClient. The request runs when sent; isDone turns true once the answer is in.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] mData = new byte[0];
        public byte[] data => mData;
        public string text => Encoding.UTF8.GetString(mData);
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }
    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler : IDisposable
    {
        internal byte[] mData;
        public byte[] data => mData;
        public string contentType { get; set; }
        public void Dispose() { }
    }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { mData = data; } }

    public class UnityWebRequestAsyncOperation
    {
        internal Task mTask;
        public bool isDone => mTask.IsCompleted;
        /// <summary>
        /// progress jumps from 0 straight to 1 when the task completes, whereas Unity reports
        /// in-between values while the transfer runs.
        /// </summary>
        public float progress => isDone ? 1 : 0;
        public UnityWebRequest webRequest { get; internal set; }
        public event Action<UnityWebRequestAsyncOperation> completed
        {
            // Handlers run through ContinueWith, usually on a thread-pool thread, and remove does
            // nothing, so a handler can never be detached; Unity invokes completed on the main
            // thread and honours removal.
            add { UnityWebRequestAsyncOperation self = this; mTask.ContinueWith(_ => value(self)); }
            remove { }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE", kHttpVerbHEAD = "HEAD";
        static readonly HttpClient sClient = new HttpClient();
        readonly Dictionary<string, string> mRequestHeaders = new Dictionary<string, string>();
        Dictionary<string, string> mResponseHeaders = new Dictionary<string, string>();
        UnityWebRequestAsyncOperation mOperation;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler d, UploadHandler u) { this.url = url; this.method = method; downloadHandler = d; uploadHandler = u; }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => mOperation != null && mOperation.isDone;
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Head(string url) => new UnityWebRequest(url, kHttpVerbHEAD, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string url) => new UnityWebRequest(url, kHttpVerbDELETE, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Put(string url, string body) => new UnityWebRequest(url, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(body)));
        public static UnityWebRequest Put(string url, byte[] body) => new UnityWebRequest(url, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(body));
        public static UnityWebRequest Post(string url, string body) => new UnityWebRequest(url, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(body)));

        public void SetRequestHeader(string n, string v) => mRequestHeaders[n] = v;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            mOperation = new UnityWebRequestAsyncOperation { webRequest = this, mTask = Run() };
            return mOperation;
        }
        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        async Task Run()
        {
            try
            {
                var msg = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler?.data != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data);
                    if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (KeyValuePair<string, string> h in mRequestHeaders)
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    {
                        msg.Content ??= new ByteArrayContent(new byte[0]);
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                // A timeout of zero or less falls back to a fixed 100-second limit here, whereas
                // in Unity a timeout of 0 means no limit is applied.
                using var cts = new System.Threading.CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : TimeSpan.FromSeconds(100));
                HttpResponseMessage resp = await sClient.SendAsync(msg, cts.Token).ConfigureAwait(false);
                responseCode = (long)resp.StatusCode;
                var headers = new Dictionary<string, string>();
                foreach (var h in resp.Headers) headers[h.Key] = string.Join(", ", h.Value);
                foreach (var h in resp.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                mResponseHeaders = headers;
                byte[] body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (downloadHandler != null) { downloadHandler.mData = body; downloadHandler.isDone = true; }
                if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.InnerException?.Message ?? e.Message;
            }
        }
        /// <summary>
        /// Abort has an empty body, so a request that was already sent runs to its end; in Unity it
        /// cancels the transfer.
        /// </summary>
        public void Abort() { }
        public void Dispose() { }
    }
}
