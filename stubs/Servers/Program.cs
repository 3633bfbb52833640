// Stand-ins for the game's servers, on 127.0.0.1 only: the content server (8080) and the cross-promo server (8083) serve files/.
using System;
using System.IO;

namespace Servers
{
    public static class Program
    {
        /// <summary>The folder the file servers serve: files/ beside the program.</summary>
        public static readonly string Files = Path.Combine(AppContext.BaseDirectory, "files");

        public static int Main(string[] args)
        {
            using (new FileServer(8080, Files))
            using (new FileServer(8083, Files))
            {
                Console.WriteLine("Serving " + Files + " on 127.0.0.1:8080 and :8083. Press Enter to stop.");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
