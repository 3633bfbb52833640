// Stand-in for the game's content and cross-promo servers: serves the files under a folder as http://127.0.0.1:<port>/?file=<path>.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Servers
{
    public sealed class FileServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _root;

        public FileServer(int port, string root)
        {
            _root = Path.GetFullPath(root);
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                string name = context.Request.QueryString["file"] ?? "";
                string path = Path.GetFullPath(Path.Combine(_root, name.TrimStart('/')));
                HttpListenerResponse response = context.Response;
                if (path.StartsWith(_root + Path.DirectorySeparatorChar) && File.Exists(path))
                {
                    byte[] data = File.ReadAllBytes(path);
                    response.ContentLength64 = data.Length;
                    response.OutputStream.Write(data, 0, data.Length);
                }
                else response.StatusCode = 404;
                response.Close();
            }
        }

        public void Dispose() { _listener.Close(); }
    }
}
