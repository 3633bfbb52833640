// Stand-in for Unity's DownloadHandler, DownloadHandlerBuffer, DownloadHandlerScript and DownloadHandlerTexture: take a request's body as it arrives.
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal MemoryStream m_Buffer;
        internal byte[] m_Preallocated;
        internal volatile float m_Progress;
        volatile bool m_Done;

        internal DownloadHandler() { }

        public bool isDone { get { return m_Done; } }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }

        protected virtual byte[] GetData() { return m_Buffer?.ToArray(); }
        /// <summary>
        /// Always decodes as UTF-8 in this stub, whereas Unity takes the encoding from the charset
        /// in the response's Content-Type header and falls back to UTF-8.
        /// </summary>
        protected virtual string GetText() { byte[] bytes = GetData(); return bytes == null ? "" : Encoding.UTF8.GetString(bytes); }
        protected virtual float GetProgress() { return m_Progress; }
        protected virtual bool ReceiveData(byte[] data, int dataLength) { m_Buffer?.Write(data, 0, dataLength); return true; }
        protected virtual void ReceiveContentLengthHeader(ulong contentLength) { ReceiveContentLength((int)contentLength); }
        protected virtual void ReceiveContentLength(int contentLength) { }
        protected virtual void CompleteContent() { }

        // Called by UnityWebRequest's background task as the body arrives.
        internal void OnContentLength(ulong length) { ReceiveContentLengthHeader(length); }
        internal bool OnData(byte[] chunk, int length) { return ReceiveData(chunk, length); }
        internal void OnComplete() { CompleteContent(); m_Done = true; }
        internal float Progress() { return GetProgress(); }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { m_Buffer = new MemoryStream(); }
    }

    public class DownloadHandlerScript : DownloadHandler
    {
        public DownloadHandlerScript() { }
        public DownloadHandlerScript(byte[] preallocatedBuffer) { m_Preallocated = preallocatedBuffer; }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;
        bool m_Decoded;

        public DownloadHandlerTexture() { m_Buffer = new MemoryStream(); }

        // Decoded on the main thread when first asked for; null when the body is not an image.
        public Texture2D texture
        {
            get
            {
                if (!m_Decoded && isDone)
                {
                    m_Decoded = true;
                    var texture = new Texture2D(2, 2);
                    if (texture.LoadImage(GetData())) m_Texture = texture;
                }
                return m_Texture;
            }
        }

        /// <summary>
        /// Gives null when the request has no download handler or one of another type, where Unity
        /// throws.
        /// </summary>
        public static Texture2D GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerTexture)?.texture; }
    }
}
