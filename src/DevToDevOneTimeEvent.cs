using UnityEngine;

namespace DevToDev
{
    /// <summary>
    /// A DevToDev custom event sent at most once per device: the first Send for an id sends the
    /// event named title and remembers the id in PlayerPrefs; later sends do nothing.
    /// </summary>
    public class DevToDevOneTimeEvent
    {
        private const string PREFS_PREFIX = "DTD_OneTime_";

        private readonly string _id;
        private readonly string _title;
        private readonly CustomEventParams _params;

        public DevToDevOneTimeEvent(string id, string title)
        {
            _id = id;
            _title = title;
        }

        public DevToDevOneTimeEvent(string id, string title, CustomEventParams eventParams)
        {
            _id = id;
            _title = title;
            _params = eventParams;
        }

        /// <summary>True when the event was sent now, false when it had been sent before.</summary>
        public bool Send()
        {
            if (PlayerPrefs.HasKey(PREFS_PREFIX + _id))
                return false;

            if (_params == null)
                DevToDev.Analytics.CustomEvent(_title);
            else
                DevToDev.Analytics.CustomEvent(_title, _params);

            PlayerPrefs.SetInt(PREFS_PREFIX + _id, 1);
            return true;
        }
    }
}
