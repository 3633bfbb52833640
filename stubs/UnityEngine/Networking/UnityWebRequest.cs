// Stand-in for Unity's UnityWebRequest and UnityWebRequestAsyncOperation: reads files, the Android streaming-assets form and http(s) in a background task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient s_Http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        UnityWebRequestAsyncOperation m_Operation;
        CancellationTokenSource m_Cancel;
        volatile bool m_Done, m_Aborted;
        bool m_NetworkError;
        string m_Error;
        long m_ResponseCode;

        public UnityWebRequest() { method = "GET"; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() }; }
        public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() }; }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        // isDone is written last by the background task (volatile), so every result read after it is complete.
        public bool isDone { get { return m_Done; } }
        public bool isNetworkError { get { return m_Done && m_NetworkError; } }
        public bool isHttpError { get { return m_Done && !m_NetworkError && m_ResponseCode >= 400; } }
        public bool isError { get { return isNetworkError; } }
        public string error { get { return m_Done ? m_Error : null; } }
        public long responseCode { get { return m_ResponseCode; } }
        public float downloadProgress { get { return m_Done ? 1f : downloadHandler != null ? downloadHandler.Progress() : 0f; } }

        /// <summary>
        /// This stub checks nothing; Unity throws on a null or empty header name and once the
        /// request has been sent.
        /// </summary>
        public void SetRequestHeader(string name, string value) { m_RequestHeaders[name] = value; }
        public string GetResponseHeader(string name) { return m_ResponseHeaders.TryGetValue(name, out string value) ? value : null; }

        public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cancel = new CancellationTokenSource();
            if (timeout > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            string path = LocalPath(url ?? "");
            Task.Run(() => Run(path, m_Cancel.Token));
            return m_Operation;
        }

        public void Abort()
        {
            if (m_Operation == null || m_Done) return;
            m_Aborted = true;
            m_Cancel.Cancel();
        }

        /// <summary>
        /// Only aborts in this stub, whereas Unity also frees the request and, by default, disposes
        /// its download handler.
        /// </summary>
        public void Dispose() { Abort(); }

        // file://<path>, jar:file://<anything>!/assets/<name> (streaming assets) and plain paths are files; anything else goes to HttpClient.
        static string LocalPath(string url)
        {
            const string assets = "!/assets/";
            int at = url.IndexOf(assets, StringComparison.Ordinal);
            if (url.StartsWith("jar:file://", StringComparison.Ordinal) && at >= 0) return Path.Combine(Application.streamingAssetsPath, url.Substring(at + assets.Length));
            if (url.StartsWith("file://", StringComparison.Ordinal)) return Uri.UnescapeDataString(url.Substring("file://".Length));
            return url.Contains("://") ? null : url;
        }

        async Task Run(string path, CancellationToken token)
        {
            string error = null;
            bool networkError = false;
            try
            {
                if (path != null)
                {
                    using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, true))
                        await Pump(file, file.Length, token);
                }
                else
                {
                    using (var request = new HttpRequestMessage(new HttpMethod(method), url))
                    {
                        foreach (var header in m_RequestHeaders) request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        using (HttpResponseMessage response = await s_Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                        {
                            m_ResponseCode = (long)response.StatusCode;
                            foreach (var header in response.Headers.Concat(response.Content.Headers)) m_ResponseHeaders[header.Key] = string.Join(", ", header.Value);
                            if (m_ResponseCode >= 400) error = "HTTP/1.1 " + m_ResponseCode + " " + response.ReasonPhrase;
                            using (Stream body = await response.Content.ReadAsStreamAsync(token))
                                await Pump(body, response.Content.Headers.ContentLength, token);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                networkError = true;
                error = m_Aborted ? "Request aborted" : "Request timeout";
            }
            catch (Exception e)
            {
                networkError = true;
                error = e.Message;
            }
            m_Error = error;
            m_NetworkError = networkError;
            m_Done = true;
            Interlocked.MemoryBarrier();
            m_Operation.progress = 1f;
            m_Operation.isDone = true;
        }

        // Streams the body into the download handler, calling its callbacks on this background thread.
        async Task Pump(Stream body, long? length, CancellationToken token)
        {
            DownloadHandler handler = downloadHandler;
            if (handler != null && length.HasValue) handler.OnContentLength((ulong)length.Value);
            byte[] buffer = handler?.m_Preallocated ?? new byte[16384];
            long received = 0;
            int read;
            while ((read = await body.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
            {
                received += read;
                if (handler == null) continue;
                if (length > 0) handler.m_Progress = (float)received / length.Value;
                byte[] chunk = handler.m_Preallocated != null ? buffer : buffer.AsSpan(0, read).ToArray();
                // Unity calls a handler's ReceiveData on the main thread; this stub calls it on
                // the background task, so an override runs off the main thread here.
                if (!handler.OnData(chunk, read))
                {
                    m_Aborted = true;
                    throw new OperationCanceledException();
                }
            }
            handler?.OnComplete();
        }
    }
}
