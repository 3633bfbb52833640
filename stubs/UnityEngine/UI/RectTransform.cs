// Stand-in for Unity's RectTransform: a Transform with a rectangle for UI layout.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
    }
}
