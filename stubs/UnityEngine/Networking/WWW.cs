// Stand-in for Unity's WWW: a GET request (UnityWebRequest underneath) that a coroutine can wait for.
using System;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Networking.UnityWebRequest m_Request;

        public WWW(string url)
        {
            m_Request = Networking.UnityWebRequest.Get(url);
            m_Request.SendWebRequest();
        }

        public string url { get { return m_Request.url; } }
        public bool isDone { get { return m_Request.isDone; } }
        public override bool keepWaiting { get { return !isDone; } }
        public float progress { get { return m_Request.downloadProgress; } }
        public string error { get { return isDone ? m_Request.error : null; } }
        public byte[] bytes { get { return isDone ? m_Request.downloadHandler.data : Array.Empty<byte>(); } }
        public string text { get { return isDone ? m_Request.downloadHandler.text : ""; } }

        public void Dispose() { m_Request.Dispose(); }
    }
}
