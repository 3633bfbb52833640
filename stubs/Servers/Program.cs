// Stand-ins for the game's servers, on 127.0.0.1 only: the content server (8080) and the cross-promo server (8083) serve files/;
// the rating and multiplayer servers listen on the ports of the game's settings file (verify.json, copied beside the program).
using System;
using System.IO;

namespace Servers
{
    public static class Program
    {
        /// <summary>The folder the file servers serve: files/ beside the program.</summary>
        public static readonly string Files = Path.Combine(AppContext.BaseDirectory, "files");

        /// <summary>The game's settings file: server addresses and the rating server's key.</summary>
        public static readonly string Settings = Path.Combine(AppContext.BaseDirectory, "verify.json");

        public static int Main(string[] args)
        {
            using (new FileServer(8080, Files))
            using (new FileServer(8083, Files))
            using (new RatingServer(Settings))
            using (new MultiplayerServer(Settings))
            {
                Console.WriteLine("Serving " + Files + " on 127.0.0.1:8080 and :8083, the rating and multiplayer servers of " + Settings + ". Press Enter to stop.");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
