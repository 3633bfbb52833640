/*
 * Base for analytics listeners that forward events and timings to the Analytics object on
 * MySingleton.Instance. TrackEvent also builds a text description for Log, which has an empty
 * body.
 */
using System;
using Analytics;
using UnityEngine;
using UnityEngine.Serialization;

namespace Analytics
{
    public abstract class AbstractListener : IListener
    {
        public void TrackEvent(string category, string action, string label = "", int value = 1)
        {
            MySingleton.Instance.Analytics.SendEvent(category, action, label, value);
            string message = string.Format("category:{0},action:{1}, label:{2}, value{3}", category, action, label, value);
            Log(message);
        }

        public void TrackTime(string category, string variable, TimeSpan time, string label)
        {
            // Convert.ToInt32 rounds to the nearest integer, so 1500.4 ms gives 1500. A span
            // longer than int.MaxValue milliseconds, about 24.8 days, throws OverflowException.
            int milliseconds = System.Convert.ToInt32(time.TotalMilliseconds);
            MySingleton.Instance.Analytics.TrackTime(category, variable, milliseconds, label);
        }

        private void Log(string message)
        {
        }
    }
}
