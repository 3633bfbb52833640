/*
 * When the base trigger fires, sends the inherited category as a DevToDev custom event, attaching
 * every configured key/value pair as a string parameter. Action and label are not sent.
 */
using System.Collections.Generic;
using DevToDev;
using UnityEngine;

public class DevToDevAnalyticsEvent : SendAnalyticsEvent
{
    [Header("This script use only category value!")] [SerializeField]
    private List<Pair> _params;

    protected override void SendEvent()
    {
        // With no pairs configured, a bare event is sent with the category only.
        if (_params.IsNullOrEmpty())
        {
            DevToDev.Analytics.CustomEvent(category);
        }
        else
        {
            CustomEventParams pars = new CustomEventParams();
            foreach (var p in _params)
            {
                pars.AddParam(p.Key, p.Value);
            }

            DevToDev.Analytics.CustomEvent(category, pars);
        }
    }

    /// <summary>
    /// Serializable so that the pairs can be edited in the inspector.
    /// </summary>
    [System.Serializable]
    internal class Pair
    {
        public string Key;
        public string Value;
    }
}
