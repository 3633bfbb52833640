// Stand-in host API (not Unity's): what the editor does when a method is chosen in an event's list in the inspector. The call is kept
// with the object (a prefab's button calls the method on each copy of the prefab), unlike a listener added at run time.
using UnityEngine;
using UnityEngine.Events;

namespace StandIn
{
    public static class PersistentListeners
    {
        /// <summary>Adds the call of a method of a component (or GameObject) as a persistent call of the event.</summary>
        public static void Add(UnityEvent e, UnityAction call) { e.AddPersistentCall((Object)call.Target, call.Method.Name); }
    }
}
