// Stand-in plumbing for WWW and UnityWebRequest: file:// URLs and plain paths are read from disk; http(s) URLs are sent to
// EngineHost.HttpRedirect ("host:port" on this machine) keeping path and query, never to the host written in the URL.
// A request starts at once and reports done on a later frame (it waits for the HTTP answer then, up to its timeout).
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal sealed class WebFetch
    {
        static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = false, UseCookies = false })
            { Timeout = Timeout.InfiniteTimeSpan };

        readonly int m_StartFrame;
        readonly Task<(byte[] data, long code, string error, string status)> m_Task;
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        readonly int m_TimeoutSeconds;
        bool m_Done;

        public byte[] Data { get; private set; }
        public long ResponseCode { get; private set; }
        public string Error { get; private set; }        // network / file error, else null
        public string HttpStatus { get; private set; }   // "404 Not Found" when the server answered with an error code, else null
        public bool Aborted { get; private set; }

        public WebFetch(string url, string method, byte[] body, string contentType, int timeoutSeconds)
        {
            m_StartFrame = Time.frameCount;
            m_TimeoutSeconds = timeoutSeconds > 0 ? timeoutSeconds : 30;
            url ??= "";
            int scheme = url.IndexOf("://", StringComparison.Ordinal);
            string prefix = scheme > 0 ? url.Substring(0, scheme).ToLowerInvariant() : "";
            if (prefix == "http" || prefix == "https") m_Task = SendHttp(url, method, body, contentType, m_Cancel.Token);
            else if (prefix == "" || prefix == "file") m_Task = Task.FromResult(ReadFile(prefix == "" ? url : FilePath(url.Substring(7))));
            else m_Task = Task.FromResult(((byte[])null, 0L, "Unsupported Protocol", (string)null));
        }

        // file:///C:/x -> C:/x on Windows; %20 and the like are decoded when the literal path does not exist.
        static string FilePath(string p)
        {
            if (p.Length >= 3 && p[0] == '/' && p[2] == ':') p = p.Substring(1);
            if (!File.Exists(p)) { string u = Uri.UnescapeDataString(p); if (File.Exists(u)) p = u; }
            return p;
        }

        static (byte[], long, string, string) ReadFile(string path)
        {
            try { return (File.ReadAllBytes(path), 200L, null, null); }
            catch (Exception) { return (null, 0L, "Cannot connect to destination host", null); }
        }

        static async Task<(byte[], long, string, string)> SendHttp(string url, string method, byte[] body, string contentType, CancellationToken ct)
        {
            string target = EngineHost.HttpRedirect;
            if (string.IsNullOrEmpty(target)) return (null, 0L, "Cannot resolve destination host", null);
            Uri local;
            try { local = new Uri("http://" + target + new Uri(url).PathAndQuery); }
            catch (UriFormatException) { return (null, 0L, "Malformed URL", null); }
            try
            {
                using var req = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? "GET" : method), local);
                if (body != null)
                {
                    req.Content = new ByteArrayContent(body);
                    if (!string.IsNullOrEmpty(contentType)) req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                using var resp = await s_Client.SendAsync(req, ct).ConfigureAwait(false);
                byte[] data = await resp.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
                int code = (int)resp.StatusCode;
                return (data, code, null, code >= 400 ? code + " " + resp.ReasonPhrase : null);
            }
            catch (OperationCanceledException) { return (null, 0L, "Request timeout", null); }
            catch (Exception) { return (null, 0L, "Cannot connect to destination host", null); }
        }

        public bool IsDone
        {
            get
            {
                if (m_Done) return true;
                if (Time.frameCount <= m_StartFrame) return false;
                if (!m_Task.IsCompleted && !m_Task.Wait(TimeSpan.FromSeconds(m_TimeoutSeconds))) m_Cancel.Cancel();
                var r = m_Task.Result;
                (Data, ResponseCode, Error, HttpStatus) = r;
                m_Done = true;
                return true;
            }
        }

        public void Abort()
        {
            if (m_Done) return;
            m_Cancel.Cancel();
            m_Done = true; Aborted = true;
            Data = null; ResponseCode = 0; Error = "Request aborted"; HttpStatus = null;
        }
    }
}
