// Stand-in for Unity's WWW: a GET through WebFetch (file:// and paths from disk, http(s) to EngineHost.HttpRedirect); a coroutine yielding it waits until it is done.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly WebFetch m_Fetch;
        AssetBundle m_Bundle;
        bool m_BundleRead;

        public WWW(string url)
        {
            this.url = url;
            m_Fetch = new WebFetch(url, "GET", null, null, 0);
        }

        public string url { get; }
        public bool isDone => m_Fetch.IsDone;
        public override bool keepWaiting => !isDone;
        public float progress => isDone ? 1f : 0f;

        // null until done and when all went well; "404 Not Found" style for HTTP error codes.
        public string error => !isDone ? null : m_Fetch.Error ?? m_Fetch.HttpStatus;

        public byte[] bytes
        {
            get
            {
                if (!isDone) { Debug.LogError("WWW is not ready downloading yet"); return new byte[0]; }
                return m_Fetch.Data ?? new byte[0];
            }
        }

        public string text
        {
            get
            {
                var b = bytes;
                using var r = new StreamReader(new MemoryStream(b), Encoding.UTF8, true);
                return r.ReadToEnd();
            }
        }

        // The downloaded bytes read as a stand-in asset bundle (see AssetBundle.cs); null, with an error logged, if they are not one.
        public AssetBundle assetBundle
        {
            get
            {
                if (!isDone) { Debug.LogError("WWW is not ready downloading yet"); return null; }
                if (!m_BundleRead)
                {
                    m_BundleRead = true;
                    if (error == null) m_Bundle = AssetBundle.FromBytes(m_Fetch.Data ?? new byte[0], url);
                }
                return m_Bundle;
            }
        }

        public void Dispose() => m_Fetch.Abort();
    }
}
