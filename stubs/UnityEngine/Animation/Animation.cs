// Stand-in for Unity's legacy Animation and AnimationClip: the name of the clip last played, kept as state.
namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
    }

    public sealed class Animation : Behaviour
    {
        string m_Playing;

        public bool Play(string animation) { m_Playing = animation; return true; }
        public bool IsPlaying(string name) { return m_Playing == name; }
    }
}
