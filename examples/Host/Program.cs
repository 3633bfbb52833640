// The start: plays Unity's part. Registers the scenes, loads the first one (or the scene named on the command line, as the editor plays the open scene), runs frames and reads the player's commands.
using System;
using StandIn;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = args.Length > 0 ? args[0] : Scenes.First;
            Scenes.NewGameCutscene = true;
            Scenes.Register();
            Engine.Start(scene);
            if (scene == "Comics") Scenes.ShowComic();
            Engine.Frame();
            var commands = new Commands();
            Console.WriteLine("Started in scene " + scene + ". Commands: tap, set, key, axis, frames, wait, pause, text, ls, log, quit.");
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
