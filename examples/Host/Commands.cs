// The host's commands: the player's input (tap, set, key, axis), time (frames, wait, pause) and what the player sees (text, ls, log).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public class Commands
    {
        public string Run(string line)
        {
            // Splits off only the first word, so the argument keeps its inner spaces: "tap
            // Canvas/Play Button" gives the command "tap" and the argument "Canvas/Play Button",
            // which is trimmed again below.
            string[] parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            // A blank or all-space line returns an empty string, which Program does not print.
            if (parts.Length == 0) return "";
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (parts[0])
                {
                    case "tap": return Tap(arg);
                    case "set": return Set(arg);
                    case "key":
                        Feed.Tap(arg);
                        // A key tap is followed by two frames, where tap and set run one.
                        Engine.Frames(2);
                        return "";
                    case "axis":
                        // the value is the last word: axis names may hold spaces ("Mouse X")
                        int space = arg.LastIndexOf(' ');
                        // With "Mouse X 0.5" the name is "Mouse X" and the value 0.5; with no
                        // space LastIndexOf gives -1, Substring throws an
                        // ArgumentOutOfRangeException, and the catch below reports a bad command.
                        Feed.Axis(arg.Substring(0, space), float.Parse(arg.Substring(space + 1), CultureInfo.InvariantCulture));
                        return "";
                    case "frames": Engine.Frames(int.Parse(arg)); return Clock();
                    case "wait": Engine.Wait(float.Parse(arg, CultureInfo.InvariantCulture)); return Clock();
                    case "pause": return Pause(float.Parse(arg, CultureInfo.InvariantCulture));
                    // A missing object and an object with no text give different answers.
                    case "text": return Find(arg) is GameObject go ? TextOf(go) ?? "(no text)" : "no object " + arg;
                    case "ls": return List(arg);
                    case "log": return string.Join("\n", Log.Take());
                    case "quit": Engine.Quit(); return "bye";
                    default: return "unknown command " + parts[0];
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
            {
                // Only parse, argument, index and overflow errors become this message; any other
                // exception goes on to the caller. Numbers use the invariant culture, so "0.5"
                // parses and "0,5" does not.
                return "bad command: " + line;
            }
        }

        /// <summary>
        /// Gives, for example, "frame 120, time 2.00 s" after a frames or wait command.
        /// </summary>
        static string Clock() { return string.Format(CultureInfo.InvariantCulture, "frame {0}, time {1:0.00} s", Time.frameCount, Time.time); }

        // The player sends the game to the background for that many real seconds (the game reads the clock), then comes back.
        static string Pause(float seconds)
        {
            Engine.Pause(true);
            // No frames run while the thread sleeps; one frame runs after unpausing, so the game
            // sees its return before the command answers.
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(seconds));
            Engine.Pause(false);
            Engine.Frame();
            return "";
        }

        string Tap(string path)
        {
            GameObject go = Find(path);
            // Find also returns inactive objects, so this check refuses taps on anything hidden in
            // the hierarchy.
            if (go == null || !go.activeInHierarchy) return "no active object " + path;
            // The first component in component order that implements ITappable gets the tap.
            ITappable control = go.GetComponents<Component>().OfType<ITappable>().FirstOrDefault();
            if (control == null) return path + " is not a button or toggle";
            control.Tap();
            Engine.Frame();
            return "";
        }

        string Set(string arg)
        {
            // Everything before the last space is the path: "Volume Slider 0.5" sets "Volume
            // Slider" to 0.5.
            string path = arg.Substring(0, arg.LastIndexOf(' '));
            float value = float.Parse(arg.Substring(path.Length + 1), CultureInfo.InvariantCulture);
            GameObject go = Find(path);
            if (go == null || !go.activeInHierarchy) return "no active object " + path;
            ISettable control = go.GetComponents<Component>().OfType<ISettable>().FirstOrDefault();
            if (control == null) return path + " is not a slider or dropdown";
            control.Set(value);
            Engine.Frame();
            return "";
        }

        /// <summary>Finds an object by hierarchy path ("Root/Child/…") among the loaded scenes, inactive ones too; "Name#2" is the second child of that name.</summary>
        public static GameObject Find(string path)
        {
            // A leading or trailing slash is dropped, and the path splits into the root name and
            // the rest. Several roots may share a name, so each is tried until the rest resolves.
            string[] p = path.Trim('/').Split(new[] { '/' }, 2);
            foreach (GameObject root in Roots())
            {
                if (root.name != p[0]) continue;
                if (p.Length == 1) return root;
                Transform t = Child(root.transform, p[1]);
                if (t != null) return t.gameObject;
            }
            return null;
        }

        // As Transform.Find (the first child of each name), where "Name#k" takes the k-th of the children of that name (a list's cells are copies of one name).
        static Transform Child(Transform parent, string path)
        {
            foreach (string step in path.Split('/'))
            {
                // The last '#' marks the index: "Cell#2" gives name "Cell" and k = 2, so Skip(1)
                // takes the second child named "Cell". A step without '#' takes the first. Once a
                // step finds nothing, parent stays null through the remaining steps.
                int mark = step.LastIndexOf('#');
                string name = mark < 0 ? step : step.Substring(0, mark);
                int k = mark < 0 ? 1 : int.Parse(step.Substring(mark + 1));
                parent = parent == null ? null : parent.Cast<Transform>().Where(c => c.name == name).Skip(k - 1).FirstOrDefault();
            }
            return parent;
        }

        static GameObject[] Roots()
        {
            var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt).ToList();
            // The DontDestroyOnLoad scene is added after the loaded scenes, so objects kept across
            // loads, such as "Verify", are found too.
            scenes.Add(Engine.DontDestroyOnLoadScene);
            return scenes.SelectMany(s => s.GetRootGameObjects()).ToArray();
        }

        static string TextOf(GameObject go)
        {
            foreach (Component c in go.GetComponents<Component>())
            {
                // A slider reports its value before any text property is looked at.
                if (c is UnityEngine.UI.Slider slider) return slider.value.ToString(CultureInfo.InvariantCulture);
                // Any component with a string property named "text" counts; the first such
                // component in component order wins.
                PropertyInfo p = c.GetType().GetProperty("text", typeof(string));
                if (p != null) return (string)p.GetValue(c);
            }
            return null;
        }

        static string List(string path)
        {
            var sb = new StringBuilder();
            // With no path, every root of every scene is listed.
            if (path.Length > 0)
            {
                GameObject go = Find(path);
                if (go == null) return "no object " + path;
                Write(sb, go.transform, 0);
            }
            else
                foreach (GameObject root in Roots()) Write(sb, root.transform, 0);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, Transform t, int depth)
        {
            GameObject go = t.gameObject;
            // Each level indents two spaces: `  Play (off) [Image, Button] "Play"`.
            sb.Append(' ', depth * 2).Append(go.name);
            // This is activeSelf, so a child under an inactive parent is not marked off.
            if (!go.activeSelf) sb.Append(" (off)");
            // Transform is left out of the list, and so is RectTransform, which derives from it.
            string[] comps = go.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name).ToArray();
            if (comps.Length > 0) sb.Append(" [").Append(string.Join(", ", comps)).Append(']');
            string text = TextOf(go);
            // Newlines in the text are escaped, so each object stays on one line.
            if (text != null) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            sb.Append('\n');
            // Children are written in sibling order, inactive ones included.
            for (int i = 0; i < t.childCount; i++) Write(sb, t.GetChild(i), depth + 1);
        }
    }
}
