// Stand-in for the game's TCP servers' listener (rating, multiplayer): on 127.0.0.1 only, each connection served on its own task until the game closes it.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Servers
{
    public sealed class TcpServer : IDisposable
    {
        readonly TcpListener _listener;
        readonly Action<NetworkStream> _serve;
        readonly List<TcpClient> _clients = new List<TcpClient>();

        public TcpServer(int port, Action<NetworkStream> serve)
        {
            _serve = serve;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Task.Run(Accept);
        }

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                lock (_clients) _clients.Add(client);
                _ = Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            try { _serve(client.GetStream()); }
            catch (Exception) { } // the game closed the connection
            finally { client.Close(); }
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients) foreach (TcpClient client in _clients) client.Close();
        }
    }
}
