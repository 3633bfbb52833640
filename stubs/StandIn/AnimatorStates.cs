// Stand-in host API (not Unity's): what an Animator Controller asset would hold, per state, for the stand-in Animator to play:
// the bool or trigger (or integer value) that enters the state, its clip's length, the float parameters its curves drive and its animation events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
    [Serializable]
    public sealed class AnimatorState
    {
        /// <summary>The state's name, as GetCurrentAnimatorStateInfo(0).IsName sees it.</summary>
        public string Name;
        /// <summary>The bool or trigger parameter that enters the state while it is true (a trigger is used up on entering), or an integer parameter's value ("State=1").</summary>
        public string When;
        /// <summary>The clip's length in seconds; the state is left at its end once When no longer holds.</summary>
        public float Length = 1f;
        /// <summary>The float parameters the clip's curves drive, over the clip's own seconds; they fall back to 0 when the state is left.</summary>
        public Dictionary<string, AnimationCurve> Curves = new Dictionary<string, AnimationCurve>();
        /// <summary>Animation events: the clip second and the method sent (SendMessage) to the animator's object.</summary>
        public List<KeyValuePair<float, string>> Events = new List<KeyValuePair<float, string>>();

        public AnimatorState(string name, string when, float length) { Name = name; When = when; Length = length; }

        /// <summary>A curve that is 0 at the clip's start and end and 1 from <paramref name="from"/> to <paramref name="to"/> (clip seconds).</summary>
        public AnimatorState Pulse(string parameter, float from, float to)
        {
            Curves[parameter] = new AnimationCurve(new Keyframe(0f, 0f, 0f, float.PositiveInfinity), new Keyframe(from, 1f, 0f, float.PositiveInfinity),
                new Keyframe(to, 0f, 0f, float.PositiveInfinity));
            return this;
        }

        public AnimatorState Event(float time, string method) { Events.Add(new KeyValuePair<float, string>(time, method)); return this; }
    }

    public static class Animators
    {
        /// <summary>Gives the Animator the states its controller asset would hold (the editor's part of a scene or prefab).</summary>
        public static Animator Define(Animator animator, params AnimatorState[] states)
        {
            animator.m_States = states;
            return animator;
        }

        /// <summary>Adds states to those the Animator holds already (a scene's own clips on a controller another part defined).</summary>
        public static Animator Add(Animator animator, params AnimatorState[] states)
        {
            var all = new List<AnimatorState>(animator.m_States);
            all.AddRange(states);
            animator.m_States = all.ToArray();
            return animator;
        }
    }
}
