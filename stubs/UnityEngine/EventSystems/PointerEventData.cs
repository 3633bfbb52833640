// Stand-in for Unity's PointerEventData, IEventSystemHandler and IPointerClickHandler: the pointer click callback.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
