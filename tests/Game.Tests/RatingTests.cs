/*
 * Runs the game's rating client inside a live game. It covers the TCP connection to the rating
 * server and its failover, how encrypted and plain replies are framed and matched, the point
 * counters kept in PlayerPrefs under "rt_data", the leaderboard cache under "rtsv", and the
 * private editor actions reached by reflection. Tests either start a server from verify.json or
 * listen on its port themselves and write raw frames. They then advance frames with FramesUntil
 * until a callback or flag changes. The static helpers read singletons, so each test must start a
 * scene before using them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using GameItems;
using Host;
using Networking;
using Rating;
using Servers;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class RatingTests : GameTest
    {
        /// <summary>
        /// Both the server helpers and ListenAsServer take their ports from this file, keyed by a
        /// server name such as PrimaryRatingServer.
        /// </summary>
        static string Settings { get { return Path.Combine(Application.streamingAssetsPath, "verify.json"); } }
        /// <summary>
        /// Evaluated on every access, so it follows whatever NetworkController.Instance is at that
        /// moment, for example after Relaunch.
        /// </summary>
        static TcpConnect RatingServer { get { return NetworkController.Instance.RatingSever; } }
        static RatingController Controller { get { return RatingController.Instance; } }
        /// <summary>
        /// Semicolon-separated counters with a trailing semicolon: index 1 holds survival seconds,
        /// 2 the HUNTERS points and 3 the RESOURCE points, as the tests below read them. It is
        /// empty while the key is missing.
        /// </summary>
        static string Counters { get { return PlayerPrefs.GetString("rt_data"); } }
        // TcpConnect drops the commands sent while it reconnects
        static bool Locked { get { return (bool)typeof(TcpConnect).GetField("_socketLocked", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(RatingServer); } }

        /// <summary>
        /// Waits for Verify to finish loading its JSON, so the connection attempts it drives have
        /// been made before a test asserts on them.
        /// </summary>
        static void StartRatingScreen()
        {
            Start(Scenes.RatingTest);
            FramesUntil(() => Verify.Instance.JsonLoaded);
        }

        /// <summary>
        /// Calls a private parameterless RatingController method by name ("TestSave", "TestLoad",
        /// "LoadAllTest", "ClearCache"). A misspelled name makes GetMethod return null, and Invoke
        /// then throws.
        /// </summary>
        static void Editor(string contextMenuItem)
        {
            typeof(RatingController).GetMethod(contextMenuItem, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Controller, null);
        }

        /// <summary>
        /// Builds a saveRating command in which the hunters count is the only score given. The
        /// callback receives the server's result flag.
        /// </summary>
        static CmdSaveRating Save(string device, string name, int hunters, Action<bool> saved)
        {
            var cmd = new CmdSaveRating(saved);
            cmd.Data(device, "", name, "English", 0, 0, hunters, 0, 0);
            return cmd;
        }

        // A frame as the rating server sends it: the command's number and JSON, encrypted by the game's own key.
        static byte[] Reply(byte number, string json)
        {
            // The number is a single byte prepended to the UTF-8 JSON, so the values 101 and 102
            // used below fit. Encrypting through the live connection keeps the key the same as the
            // client's.
            return RatingServer.EncryptCommand(new[] { number }.Concat(Encoding.UTF8.GetBytes(json)).ToArray());
        }

        [Fact]
        public void ConnectsToTheSecondaryServerWhenThePrimaryIsDown()
        {
            // Only the secondary is listening, so the client's first attempt fails and is logged
            // before it moves on.
            using (new Servers.RatingServer(Settings, "SecondaryRatingServer"))
            {
                StartRatingScreen();
                Assert.True(RatingServer.IsConnected);
                Assert.Contains(Log.Lines, l => l.Contains("connect exeption : ip : 127.0.0.1 port : 8081"));
                bool saved = false;
                // A full save round trip shows the connection carries commands, not only that the
                // socket opened.
                RatingServer.SendCommand(Save("other", "Ann", 1, ok => saved = ok));
                FramesUntil(() => saved);

                // Closing while a receive is pending. The sleep and the two frames let that
                // receive finish and its result be handled before the server is disposed, so
                // NoExceptions sees any error it raised.
                RatingServer.CloseSocket();
                Assert.False(RatingServer.IsConnected);
                // the pending receive ends with 0 bytes or, if the close came first, the closed socket's error: either way on its own thread, now
                Thread.Sleep(100);
                Engine.Frames(2);
            }
            NoExceptions();
        }

        [Fact]
        public void SendsEncryptedCommandsAndReconnectsWhenDisconnected()
        {
            // No server runs yet, so every startup attempt fails and the client stays
            // disconnected.
            StartRatingScreen();
            Assert.False(RatingServer.IsConnected);
            // the last server tried was the secondary: the reconnect goes there
            using (var server = new Servers.RatingServer(Settings, "SecondaryRatingServer"))
            {
                // Asked while disconnected, this request only prompts the reconnect. The Received
                // check later lists a single getRating, which is the HUNTERS one.
                Controller.LoadRating(RatingType.VIP);
                // Commands sent while Locked is true are dropped, so the test waits for the lock
                // to clear as well as for the connection.
                FramesUntil(() => RatingServer.IsConnected && !Locked);
                GetRatingInfo[] hunters = null;
                Controller.LoadRating(RatingType.HUNTERS, rows => hunters = rows); // its reply is its own, not the unsent one's
                FramesUntil(() => hunters != null);

                // a command given as a stream goes out as its bytes alone, not the stream's whole buffer
                bool saved = false;
                // The capacity makes the stream's buffer larger than the JSON. Sending the whole
                // buffer would append zero bytes, so the successful save shows that only Length
                // bytes went out.
                var stream = new MemoryStream(1024);
                CmdSaveRating body = Save("other", "Ann", 4, null);
                byte[] json = Encoding.UTF8.GetBytes(body.CreateCommand(body));
                stream.Write(json, 0, json.Length);
                // The command object supplies the callback and the stream supplies the body.
                RatingServer.SendCommand(new CmdSaveRating(ok => saved = ok), stream);
                FramesUntil(() => saved);
                Assert.Equal(new[] { "getRating", "saveRating" }, server.Received);
                GetRatingInfo[] loaded = null;
                // Attached after the earlier loads, so it only sees the next one.
                Controller.OnRatingLoaded += rows => loaded = rows;
                Controller.LoadRating(RatingType.HUNTERS);
                FramesUntil(() => loaded != null && loaded.Length > 0);
                // Single proves that the board holds just the row saved with 4 hunters.
                Assert.Equal("Ann", loaded.Single().userName);
                Assert.Equal(4, loaded[0].score);
            }
            NoExceptions();
        }

        [Fact]
        public void RepliesReachTheirPendingCommandsEvenWhenSplitAcrossReads()
        {
            // The test plays the primary server itself: it accepts the game's socket and writes
            // frames by hand.
            TcpListener listener = ListenAsServer("PrimaryRatingServer");
            try
            {
                StartRatingScreen();
                using (Socket server = listener.AcceptSocket())
                {
                    // connected, the screen's controller asked for the four leaderboards to cache them
                    GetRatingInfo[] loaded = null;
                    Controller.OnRatingLoaded += rows => loaded = rows;
                    bool saved = false;
                    // Gives the 101 reply a pending saveRating to reach.
                    RatingServer.RegisterCommand(new CmdSaveRating(ok => saved = ok));

                    byte[] save = Reply(101, "{\"cmd\":\"saveRating\",\"result\":true}");
                    byte[] rating = Reply(102, "{\"cmd\":\"getRating\",\"ratings\":[{\"scoreType\":3,\"userName\":\"Ann\",\"score\":7}]}");
                    byte[] both = save.Concat(rating).ToArray();
                    // If save were 40 bytes and rating 60, cut would be 70. The first send would
                    // then end 30 bytes into the second frame, which the client must keep until
                    // the rest arrives.
                    int cut = save.Length + rating.Length / 2;
                    server.Send(new byte[] { 0x0a }); // an empty line is passed over
                    server.Send(both, 0, cut, SocketFlags.None);
                    // The pause makes the two parts arrive as separate reads.
                    Thread.Sleep(100);
                    server.Send(both, cut, both.Length - cut, SocketFlags.None);

                    FramesUntil(() => saved && loaded != null);
                    Assert.Equal("Ann", loaded.Single().userName);
                    // The reply is also stored in the controller's per-type cache, not only passed
                    // to OnRatingLoaded.
                    Assert.Equal(7, Controller.GetCachedRating(RatingType.HUNTERS).RatingInfo[0].score);
                }
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void PlainRepliesAreReadOneByOneWhenJoinedOrSplit()
        {
            // The multiplayer server speaks plain JSON with no separator between replies.
            TcpListener listener = ListenAsServer("PrimaryMultiplayerServer");
            // Set before the scene starts. The finally block resets both flags so later tests
            // start in single player.
            MySingleton.isMultiplayerEnabled = true;
            try
            {
                StartRatingScreen();
                using (Socket server = listener.AcceptSocket())
                {
                    CmdCraft.Reply last = null, broken = null;
                    NetworkController.Instance.MultiplayerServer.RegisterCommand(new CmdCraft("lastCraft", reply => last = reply));
                    NetworkController.Instance.MultiplayerServer.RegisterCommand(new CmdCraft("breakCraft", reply => broken = reply));
                    byte[] both = Encoding.ASCII.GetBytes("{\"cmd\":\"lastCraft\",\"id\":5}{\"cmd\":\"breakCraft\",\"items\":[{\"itemId\":7}]}");
                    // The first object is 26 bytes, so this read carries it whole plus 14 bytes of
                    // the second.
                    server.Send(both, 0, 40, SocketFlags.None);
                    Thread.Sleep(100);
                    server.Send(both, 40, both.Length - 40, SocketFlags.None);
                    FramesUntil(() => last != null && broken != null);
                    Assert.Equal((5, 7), (last.id, broken.items.Single().itemId));
                }
            }
            finally { listener.Stop(); MySingleton.isMultiplayerEnabled = MySingleton.isMultiplayer = false; }
        }

        // The server's part is played by the test, on the port the settings give that server.
        private static TcpListener ListenAsServer(string server)
        {
            using (JsonDocument settings = JsonDocument.Parse(File.ReadAllText(Settings)))
            {
                // Listens on loopback at the named entry's Port. The caller owns the listener and
                // must Stop it.
                var listener = new TcpListener(IPAddress.Loopback, settings.RootElement.GetProperty(server).GetProperty("Port").GetInt32());
                listener.Start();
                return listener;
            }
        }

        [Fact]
        public void PointsStayUntilSavedAndThoseEarnedMeanwhileAfter()
        {
            TcpListener listener = ListenAsServer("PrimaryRatingServer");
            try
            {
                StartRatingScreen();
                using (Socket server = listener.AcceptSocket())
                {
                    // Two HUNTERS points, then TestSave sends an upload carrying them.
                    Controller.ApplyValue(RatingType.HUNTERS, 2);
                    Editor("TestSave");
                    Controller.ApplyValue(RatingType.HUNTERS); // earned while the upload is on its way
                    // A refused save keeps the 2 points and the 1 earned meanwhile, so the next
                    // TestSave carries 3.
                    server.Send(Reply(101, "{\"cmd\":\"saveRating\",\"result\":false}"));
                    Thread.Sleep(100);
                    Engine.Frames(2);
                    Editor("TestSave");
                    Controller.ApplyValue(RatingType.RESOURCE, 4);
                    // Success removes only what that upload carried. The RESOURCE 4 earned after
                    // it stays, giving "0;0;0;4;".
                    server.Send(Reply(101, "{\"cmd\":\"saveRating\",\"result\":true}"));
                    // rt_data is written once the save result arrives.
                    FramesUntil(() => PlayerPrefs.HasKey("rt_data"));
                    Assert.Equal("0;0;0;4;", Counters);
                }
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void CountsPointsAndPlayedSecondsAndKeepsThemUntilUploaded()
        {
            NewGame();
            // These calls fill index 2 with "1" and index 3 with "5".
            Controller.ApplyValue(RatingType.HUNTERS);      // a kill
            Controller.ApplyValue(RatingType.RESOURCE, 5);  // a drop of five
            // 59.5 seconds of play plus the first paused second reach the autosave. Survival
            // seconds stop at the pause, hence the 55 to 60 range.
            Engine.Wait(59.5f);
            Time.timeScale = 0f;                            // paused: no more survival seconds
            Engine.Wait(1f);                                // the autosave caches the counters; no server takes them
            string cached = Counters;
            string[] counters = cached.Split(';');
            Assert.Equal(new[] { "0", "1", "5" }, new[] { counters[0], counters[2], counters[3] });
            int survival = int.Parse(counters[1]);
            Assert.InRange(survival, 55, 60);
            // A further minute while paused leaves the cached string unchanged.
            Engine.Wait(60f);
            Assert.Equal(cached, Counters);
            Time.timeScale = 1f;

            // the next start goes on from the kept counters
            Relaunch();
            Tap("Menu/NewGame");
            Play(5);
            Engine.Wait(61f);
            counters = Counters.Split(';');
            Assert.Equal("1", counters[2]);
            Assert.True(int.Parse(counters[1]) > survival + 50);
            NoExceptions();
        }

        [Fact]
        public void UploadsPointsAndResetsThemOnSuccess()
        {
            // Here the default server is started, so the game connects on NewGame.
            using (new Servers.RatingServer(Settings))
            {
                NewGame();
                Assert.True(RatingServer.IsConnected);
                Controller.ApplyValue(RatingType.HUNTERS);
                Controller.ApplyValue(RatingType.HUNTERS);
                // Waiting past a minute lets the counters upload. They reset to zeros only after
                // the save succeeds.
                Engine.Wait(61f);
                FramesUntil(() => Counters == "0;0;0;0;");

                GetRatingInfo[] rows = null;
                Controller.LoadRating(RatingType.HUNTERS, data => rows = data);
                FramesUntil(() => rows != null);
                // One row scoring 2, one point for each ApplyValue call above.
                Assert.Equal(2, rows.Single().score);
                Assert.Equal((int)RatingType.HUNTERS, rows[0].scoreType);
            }
            NoExceptions();
        }

        [Fact]
        public void LeaderboardsAreLoadedPerTypeOnConnectAndCached()
        {
            using (new Servers.RatingServer(Settings))
            {
                Start();
                FramesUntil(() => RatingServer.IsConnected);
                int saved = 0;
                // Different devices make two rows, and the callback counts replies whatever their
                // result.
                RatingServer.SendCommand(Save("device-a", "Ann", 3, ok => saved++));
                RatingServer.SendCommand(Save("device-b", "Bob", 9, ok => saved++));
                FramesUntil(() => saved == 2);

                Tap("Menu/NewGame");
                Play(5);
                // The leaderboards cached on connect are written to "rtsv".
                FramesUntil(() => PlayerPrefs.HasKey("rtsv"));
                CachedRating hunters = Controller.GetCachedRating(RatingType.HUNTERS);
                // Rows come back ordered by score, highest first, not in the order they were
                // saved.
                Assert.Equal(new[] { "Bob", "Ann" }, hunters.RatingInfo.Select(r => r.userName));
                Assert.Equal(new[] { 9, 3 }, hunters.RatingInfo.Select(r => r.score));
                // A type with no rows caches nothing, so the lookup returns null.
                Assert.Null(Controller.GetCachedRating(RatingType.VIP)); // nobody has VIP points
                // The cache is kept as XML text.
                Assert.Contains("<userName>Bob</userName>", PlayerPrefs.GetString("rtsv"));
            }
            NoExceptions();
        }

        [Fact]
        public void EditorMenuItemsSendTheRequestsAndClearTheCache()
        {
            using (var server = new Servers.RatingServer(Settings))
            {
                StartRatingScreen();
                // Four getRating requests are sent on connect to fill the cache.
                FramesUntil(() => server.Received.Count == 4); // the cache requests
                GetRatingInfo[] loaded = null;
                Controller.OnRatingLoaded += rows => loaded = rows;
                Controller.ApplyValue(RatingType.RESOURCE, 3);
                Editor("TestSave");
                // Counters reset once TestSave's upload succeeds.
                FramesUntil(() => Counters == "0;0;0;0;");
                Editor("TestLoad");
                // The one row is the RESOURCE score of 3 just saved.
                FramesUntil(() => loaded != null && loaded.Length == 1);
                Assert.Equal(3, loaded[0].score);
                Editor("LoadAllTest");
                FramesUntil(() => server.Received.Count == 7);
                // The three editor actions send saveRating, getRating and getRatingAll, in that
                // order, after the four cache requests.
                Assert.Equal(new[] { "saveRating", "getRating", "getRatingAll" }, server.Received.Skip(4));

                FramesUntil(() => PlayerPrefs.HasKey("rtsv"));
                // No frames pass before the check, so ClearCache deletes the key at once.
                Editor("ClearCache");
                Assert.False(PlayerPrefs.HasKey("rtsv"));
            }
            NoExceptions();
        }

        [Fact]
        public void TestScreenCountsPointsAndShowsTheChosenLeaderboard()
        {
            using (new Servers.RatingServer(Settings))
            {
                StartRatingScreen();
                // Two Vip taps and one Hunters tap count 2 VIP points and 1 HUNTERS point.
                Tap("RatingTest/Vip");
                Tap("RatingTest/Vip");
                Tap("RatingTest/Hunters");
                Engine.Wait(61f);
                FramesUntil(() => Counters == "0;0;0;0;");

                Tap("RatingTest/Load");
                FramesUntil(() => Find<Text>("RatingTest/Ratings").text != "");
                // The user field is empty because these rows were saved with no player name.
                Assert.Equal("user:,scoreType:VIP,score:2\n", Find<Text>("RatingTest/Ratings").text);
                // An empty result means the console command was accepted. Type 2 selects the
                // HUNTERS board, as the next check shows.
                Assert.Equal("", new Commands().Run("set RatingTest/Type 2"));
                Tap("RatingTest/Load");
                FramesUntil(() => Find<Text>("RatingTest/Ratings").text.Contains("HUNTERS"));
                Assert.Equal("user:,scoreType:HUNTERS,score:1\n", Find<Text>("RatingTest/Ratings").text);
            }
            NoExceptions();
        }

        [Fact]
        public void MultiplayerServerRunsTheCraft()
        {
            // Item ids are passed to the inventory and craft APIs as ints.
            int axe = (int)AllItems.Axe1, stick = (int)AllItems.Stick, stone = (int)AllItems.SharpStone;
            MySingleton.isMultiplayerEnabled = true;
            try
            {
                using (new MultiplayerServer(Settings))
                {
                    NewGame();
                    // The multiplayer flag is set only after the settings load in the background,
                    // so crafting before then would not reach the server.
                    FramesUntil(() => MySingleton.isMultiplayer); // the settings file is read in the background
                    DataService inventory = InventoryDB.inventoryDB;
                    CraftManager craft = CraftManager.instance;
                    OpenCraftTab();
                    craft.SetInfo(axe);

                    // not enough: the server refuses and the game offers to buy
                    inventory.RemoveItem(stick, inventory.GetRecord(stick).count);
                    craft.CraftItem();
                    FramesUntil(() => Find("GameUI/ErrorDialog/_panel").activeSelf);
                    Assert.False(craft.IsCrafting);
                    ErrorDialog.Instance.SetActive(false);

                    // 3 sticks minus the 2 the craft takes leaves the 1 checked below.
                    inventory.AddItem(stick, 3);
                    inventory.AddItem(stone, 2);
                    int stones = inventory.GetRecord(stone).count, axes = inventory.GetRecord(axe).count;
                    craft.CraftItem();
                    FramesUntil(() => craft.IsCrafting);
                    Assert.Equal(1, inventory.GetRecord(stick).count);
                    Assert.Equal(stones - 2, inventory.GetRecord(stone).count);
                    Engine.Wait(2f);
                    // About 2 seconds into the craft gives a progress between 0.3 and 0.5.
                    Assert.InRange(craft.CraftProgress, 0.3f, 0.5f);

                    // the game is closed mid-craft: the server has it go on in the next game
                    Relaunch();
                    // Clearing the flag lets the next wait observe the relaunched game setting it
                    // again.
                    MySingleton.isMultiplayer = false;
                    FramesUntil(() => MySingleton.isMultiplayer);
                    Tap("Menu/Load");
                    Tap("LoadPanel/Slot0");
                    Play(5);
                    FramesUntil(() => CraftManager.instance.IsCrafting);
                    OpenCraftTab();
                    Engine.Wait(5f);
                    // The craft resumed from the save finishes and adds exactly one axe.
                    FramesUntil(() => InventoryDB.inventoryDB.GetRecord(axe).count == axes + 1);
                    Assert.False(CraftManager.instance.IsCrafting);
                }
            }
            finally { MySingleton.isMultiplayerEnabled = MySingleton.isMultiplayer = false; }
            NoExceptions();
        }

        [Fact]
        public void SimpleEcodingRoundTrips()
        {
            // The text includes a non-ASCII character, so the round trip covers multi-byte UTF-8.
            string text = "Survivor №1: 42 hp";
            string encoded = SimpleEcoding.Encode(text);
            Assert.NotEqual(text, encoded);
            Assert.Equal(text, SimpleEcoding.Decode(encoded));
            string encrypted = SimpleEcoding.Encrypt(text, "key");
            Assert.Equal(text, SimpleEcoding.Decrypt(encrypted, "key"));
            // Decrypting with a different key must not give the text back.
            Assert.NotEqual(text, SimpleEcoding.Decrypt(encrypted, "other key"));
        }
    }
}
