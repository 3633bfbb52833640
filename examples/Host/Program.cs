// The start: plays Unity's part. Registers the scenes, loads the first one, runs frames and reads the player's commands.
using System;
using StandIn;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Scenes.NewGameCutscene = true;
            Scenes.Register();
            Engine.Start(Scenes.First);
            Engine.Frame();
            var commands = new Commands();
            Console.WriteLine("Started in scene " + Scenes.First + ". Commands: tap, set, key, axis, frames, wait, text, ls, log, quit.");
            string line;
            while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
            {
                string output = commands.Run(line);
                if (output.Length > 0) Console.WriteLine(output.TrimEnd('\n'));
            }
            Engine.Quit();
            return 0;
        }
    }
}
