// Stand-in for Unity's Debug: records every message in StandIn.Log (optionally echoed to the console); drawing is a no-op.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { StandIn.Log.Add("Log", message); }
        public static void LogWarning(object message) { StandIn.Log.Add("Warning", message); }
        public static void LogError(object message) { StandIn.Log.Add("Error", message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception) { StandIn.Log.AddException(exception); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }
}

namespace StandIn
{
    public static class Log
    {
        public static readonly List<string> Lines = new List<string>();
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static int ErrorCount;
        public static bool Echo;
        static readonly object gate = new object();

        internal static void Add(string kind, object message)
        {
            Write("[" + kind + "] " + (message == null ? "Null" : message.ToString()), kind == "Error", null);
        }

        internal static void AddException(Exception e)
        {
            Write("[Exception] " + e.GetType().Name + ": " + e.Message, true, e);
        }

        static void Write(string line, bool error, Exception e)
        {
            lock (gate)
            {
                Lines.Add(line);
                if (e != null) Exceptions.Add(e);
                if (error) ErrorCount++;
                if (Echo) Console.WriteLine(line);
            }
        }

        public static List<string> Take()
        {
            lock (gate)
            {
                var result = new List<string>(Lines);
                Lines.Clear();
                return result;
            }
        }

        public static void Reset()
        {
            lock (gate)
            {
                Lines.Clear();
                Exceptions.Clear();
                ErrorCount = 0;
            }
        }
    }
}
