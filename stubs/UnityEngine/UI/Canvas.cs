// Stand-in for Unity's Canvas and CanvasGroup: a drawing root that can be switched off; a group that blocks interaction and clicks below it.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
