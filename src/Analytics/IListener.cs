using System;

namespace Analytics
{
    /// <summary>Sends a part's analytics: events and timings.</summary>
    public interface IListener
    {
        void TrackEvent(string category, string action, string label = "", int value = 1);
        void TrackTime(string category, string variable, TimeSpan time, string label);
    }
}
