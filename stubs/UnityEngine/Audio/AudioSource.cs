// Stand-in for Unity's AudioSource, AudioClip and AudioListener: what would play and how loud, kept as state; no sound is made.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }

        // Seconds; blank placeholders are empty.
        public float length { get; private set; }
    }

    public sealed class AudioSource : Behaviour
    {
        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_PlayTime;
        [NonSerialized] internal AudioClip m_LastOneShot;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        // From Play until Stop, or until a clip that does not loop has run its length.
        public bool isPlaying { get { return m_Playing && clip != null && (loop || Time.time - m_PlayTime < clip.length); } }

        public void Play() { m_Playing = true; m_PlayTime = Time.time; }
        public void Stop() { m_Playing = false; }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { m_LastOneShot = clip; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
