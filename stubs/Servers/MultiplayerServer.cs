// Stand-in for the game's multiplayer server: TCP on 127.0.0.1, plain JSON commands; it runs only the player's crafts (started when the player has what the recipe needs, asked for while running, its item handed when done, cancelled).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace Servers
{
    public sealed class MultiplayerServer : IDisposable
    {
        sealed class Craft
        {
            public int Id, Count;
            public float Time; // seconds per item
            public int[] Items;
            public DateTime Started;
        }

        readonly Dictionary<string, Craft> _crafts = new Dictionary<string, Craft>();
        readonly TcpServer _tcp;

        /// <summary>Listens on the port of that server entry of the game's settings file.</summary>
        public MultiplayerServer(string settingsFile, string server = "PrimaryMultiplayerServer")
        {
            using (JsonDocument settings = JsonDocument.Parse(File.ReadAllText(settingsFile)))
                _tcp = new TcpServer(settings.RootElement.GetProperty(server).GetProperty("Port").GetInt32(), Serve);
        }

        // The game sends one JSON object after another with nothing between them: each ends where its braces close.
        void Serve(NetworkStream stream)
        {
            var command = new StringBuilder();
            int depth = 0, b;
            bool inString = false, escaped = false;
            while ((b = stream.ReadByte()) >= 0)
            {
                char ch = (char)b;
                command.Append(ch);
                if (escaped) escaped = false;
                else if (inString) { escaped = ch == '\\'; inString = ch != '"'; }
                else if (ch == '"') inString = true;
                else if (ch == '{') depth++;
                else if (ch == '}' && --depth == 0)
                {
                    object reply = Answer(command.ToString());
                    command.Clear();
                    if (reply == null) continue;
                    byte[] data = Encoding.ASCII.GetBytes(JsonSerializer.Serialize(reply));
                    stream.Write(data, 0, data.Length);
                }
            }
        }

        object Answer(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                JsonElement c = doc.RootElement;
                string name = c.GetProperty("cmd").GetString(), device = c.GetProperty("deviceId").GetString();
                lock (_crafts)
                {
                    _crafts.TryGetValue(device, out Craft craft);
                    switch (name)
                    {
                        case "craft":
                            var items = c.GetProperty("items").EnumerateArray()
                                .Select(i => new { id = i.GetProperty("id").GetInt32(), need = i.GetProperty("need").GetInt32(), have = i.GetProperty("have").GetInt32() }).ToList();
                            bool success = items.All(i => i.have >= i.need);
                            int id = c.GetProperty("id").GetInt32(), count = c.GetProperty("count").GetInt32();
                            float time = c.GetProperty("time").GetSingle();
                            if (success)
                                _crafts[device] = new Craft { Id = id, Count = count, Time = time, Items = items.Select(i => i.id).ToArray(), Started = DateTime.UtcNow };
                            return new
                            {
                                cmd = name, id, count, time = (int)Math.Round(time * count), isSuccess = success,
                                changedItems = success ? items.Select(i => new { i.id, count = i.have - i.need }).ToArray() : new object[0]
                            };
                        case "lastCraft":
                            if (craft == null) return new { cmd = name, id = 0 };
                            double done = Math.Min((DateTime.UtcNow - craft.Started).TotalSeconds, craft.Time * craft.Count);
                            return new { cmd = name, id = craft.Id, count = craft.Count, time = (int)Math.Round(craft.Time), currentTime = (float)done };
                        case "getItemData":
                            if (craft == null || craft.Id != c.GetProperty("id").GetInt32()) return null;
                            _crafts.Remove(device);
                            return new { cmd = name, id = craft.Id };
                        case "breakCraft":
                            _crafts.Remove(device);
                            return new { cmd = name, items = (craft == null ? new int[0] : craft.Items).Select(i => new { itemId = i }) };
                    }
                }
            }
            return null;
        }

        public void Dispose() { _tcp.Dispose(); }
    }
}
