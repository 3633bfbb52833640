// Stand-in for the game's rating server: TCP on 127.0.0.1, one command a line (Base64 of the AES-encrypted JSON, key and vector from the game's settings file); keeps the rating points each device submits and answers the leaderboards from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Servers
{
    public sealed class RatingServer : IDisposable
    {
        // the score types by their number (the game's RatingType) as saveRating names them
        static readonly string[] Types = { null, "vip", "survival", "hunters", "resource" };
        const byte SaveRating = 101, GetRating = 102; // the reply numbers the game reads
        const int Top = 100;

        sealed class Player
        {
            public string Name = "";
            public readonly int[] Points = new int[Types.Length];
        }

        readonly Aes _aes = Aes.Create();
        readonly Dictionary<string, Player> _players = new Dictionary<string, Player>();
        readonly TcpServer _tcp;

        /// <summary>The names of the commands received, in order.</summary>
        public readonly List<string> Received = new List<string>();

        /// <summary>Listens on the port of that server entry ("PrimaryRatingServer" or "SecondaryRatingServer") of the game's settings file.</summary>
        public RatingServer(string settingsFile, string server = "PrimaryRatingServer")
        {
            int port;
            using (JsonDocument settings = JsonDocument.Parse(File.ReadAllText(settingsFile)))
            {
                JsonElement root = settings.RootElement;
                _aes.Key = Encoding.UTF8.GetBytes(root.GetProperty("RatingCryptKey").GetString());
                _aes.IV = Encoding.UTF8.GetBytes(root.GetProperty("RatingInitVector").GetString());
                port = root.GetProperty(server).GetProperty("Port").GetInt32();
            }
            _tcp = new TcpServer(port, Serve);
        }

        void Serve(NetworkStream stream)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                byte[] reply;
                try { reply = Answer(Crypt(false, Convert.FromBase64String(line))); }
                catch (Exception e) when (e is FormatException || e is CryptographicException || e is JsonException || e is KeyNotFoundException || e is InvalidOperationException || e is IndexOutOfRangeException)
                {
                    continue; // not a command: no answer
                }
                if (reply == null) continue;
                byte[] frame = Encoding.ASCII.GetBytes(Convert.ToBase64String(Crypt(true, reply)) + "\n");
                stream.Write(frame, 0, frame.Length);
            }
        }

        byte[] Crypt(bool encrypt, byte[] data)
        {
            lock (_aes) return encrypt ? _aes.EncryptCbc(data, _aes.IV) : _aes.DecryptCbc(data, _aes.IV);
        }

        // The reply: the command's number, then its JSON; null for a command with no reply.
        byte[] Answer(byte[] command)
        {
            using (JsonDocument doc = JsonDocument.Parse(command))
            {
                JsonElement c = doc.RootElement;
                string name = c.GetProperty("cmd").GetString();
                lock (_players)
                {
                    Received.Add(name);
                    if (name == "saveRating")
                    {
                        string device = c.GetProperty("deviceId").GetString();
                        if (!_players.TryGetValue(device, out Player player)) _players[device] = player = new Player();
                        player.Name = c.GetProperty("name").GetString();
                        for (int type = 1; type < Types.Length; type++) player.Points[type] += c.GetProperty(Types[type]).GetInt32();
                        return Reply(SaveRating, new { cmd = name, result = true });
                    }
                    if (name == "getRating")
                    {
                        int type = c.GetProperty("type").GetInt32();
                        var rows = _players.Values.Where(p => p.Points[type] > 0).OrderByDescending(p => p.Points[type]).Take(Top)
                            .Select(p => new { scoreType = type, userName = p.Name, score = p.Points[type] });
                        return Reply(GetRating, new { cmd = name, ratings = rows });
                    }
                }
            }
            return null;
        }

        static byte[] Reply(byte number, object reply)
        {
            byte[] json = JsonSerializer.SerializeToUtf8Bytes(reply);
            byte[] result = new byte[json.Length + 1];
            result[0] = number;
            Buffer.BlockCopy(json, 0, result, 1, json.Length);
            return result;
        }

        public void Dispose() { _tcp.Dispose(); }
    }
}
