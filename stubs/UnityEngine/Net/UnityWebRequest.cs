// Stand-in for Unity's UnityEngine.Networking web requests: UnityWebRequest over WebFetch (file:// and paths from disk, http(s) to
// EngineHost.HttpRedirect), its async operation, and the buffer / asset-bundle download handlers (bundles: see AssetBundle.cs).
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbHEAD = "HEAD", kHttpVerbDELETE = "DELETE";

        WebFetch m_Fetch;
        UnityWebRequestAsyncOperation m_Op;
        bool m_Delivered, m_Disposed;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };

        // Old name (error-obsolete in Unity 2018) of UnityWebRequestAssetBundle.GetAssetBundle.
        public static UnityWebRequest GetAssetBundle(string uri) => UnityWebRequestAssetBundle.GetAssetBundle(uri);
        public static UnityWebRequest GetAssetBundle(string uri, uint crc) => UnityWebRequestAssetBundle.GetAssetBundle(uri, crc);

        // Old name of SendWebRequest.
        public AsyncOperation Send() => SendWebRequest();

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Disposed) throw new ArgumentNullException("UnityWebRequest has already been destroyed");
            if (m_Fetch != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            m_Fetch = new WebFetch(url, method, null, null, timeout);
            return m_Op = new UnityWebRequestAsyncOperation(this);
        }

        public bool isDone
        {
            get
            {
                if (m_Fetch == null || !m_Fetch.IsDone) return false;
                if (!m_Delivered) { m_Delivered = true; downloadHandler?.Receive(m_Fetch.Data ?? new byte[0], url); }
                return true;
            }
        }

        public bool isNetworkError => isDone && m_Fetch.Error != null;
        public bool isHttpError => isDone && m_Fetch.Error == null && m_Fetch.ResponseCode >= 400;
        // Old name of isNetworkError.
        public bool isError => isNetworkError;
        public bool isModifiable => m_Fetch == null;
        public string error => !isDone ? null : m_Fetch.Error ?? (m_Fetch.HttpStatus != null ? "HTTP/1.1 " + m_Fetch.HttpStatus : null);
        public long responseCode => isDone ? m_Fetch.ResponseCode : 0L;
        /// <summary>
        /// Progress stays 0 while the request runs and jumps to 1 once isDone is read as true,
        /// unlike Unity, which reports fractional progress as data arrives.
        /// </summary>
        public float downloadProgress => m_Fetch == null ? -1f : isDone ? 1f : 0f;
        public ulong downloadedBytes => isDone && m_Fetch.Data != null ? (ulong)m_Fetch.Data.Length : 0UL;

        public void Abort() => m_Fetch?.Abort();

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            m_Fetch?.Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
        internal override void Poll() { if (webRequest.isDone) Complete(); }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => GetAssetBundle(uri, 0u);
        public static UnityWebRequest GetAssetBundle(string uri, uint crc) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET) { downloadHandler = new DownloadHandlerAssetBundle(uri, crc) };
    }

    public abstract class DownloadHandler : IDisposable
    {
        byte[] m_Data;
        internal bool m_Done;

        public bool isDone => m_Done;
        public byte[] data => GetData();
        public string text => GetText();

        protected virtual byte[] GetData() => m_Data;
        protected virtual string GetText()
        {
            var d = GetData();
            if (d == null) return null;
            using var r = new StreamReader(new MemoryStream(d), Encoding.UTF8, true);
            return r.ReadToEnd();
        }

        internal virtual void Receive(byte[] bytes, string url) { m_Data = bytes; m_Done = true; }

        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }
        public static byte[] GetContent(UnityWebRequest www) => www.downloadHandler?.data;
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        byte[] m_Bytes;
        string m_Url;
        AssetBundle m_Bundle;
        bool m_Read;

        /// <summary>
        /// The crc argument is ignored here, while Unity checks a nonzero CRC against the
        /// downloaded bundle.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { m_Url = url; }

        protected override byte[] GetData() => throw new NotSupportedException("Raw data access is not supported for asset bundles");
        protected override string GetText() => throw new NotSupportedException("String access is not supported for asset bundles");

        internal override void Receive(byte[] bytes, string url) { m_Bytes = bytes; m_Done = true; }

        // The bundle read from the downloaded bytes; null (with an error logged) if they are not a stand-in bundle.
        public AssetBundle assetBundle
        {
            get
            {
                if (!m_Done) return null;
                if (!m_Read) { m_Read = true; m_Bundle = AssetBundle.FromBytes(m_Bytes ?? new byte[0], m_Url); }
                return m_Bundle;
            }
        }

        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }
}
