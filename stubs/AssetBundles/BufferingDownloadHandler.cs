// Stand-in for the AssetBundles library's BufferingDownloadHandler: keeps a bundle download's bytes and its size counted from the resume offset.
using System.IO;
using UnityEngine.Networking;

namespace AssetBundles
{
    public class BufferingDownloadHandler : DownloadHandlerScript
    {
        readonly MemoryStream m_Stream = new MemoryStream();

        public BufferingDownloadHandler(long startPos = 0) { StartPos = startPos; }

        public long StartPos { get; private set; }
        public long FileSize { get; private set; }

        protected override void ReceiveContentLengthHeader(ulong contentLength) { FileSize = StartPos + (long)contentLength; }
        protected override bool ReceiveData(byte[] data, int dataLength) { m_Stream.Write(data, 0, dataLength); return true; }
        protected override byte[] GetData() { return m_Stream.ToArray(); }
    }
}
