// Stand-in for the pointer click handler interface of UnityEngine.EventSystems (Unity UI): the host sends
// its taps through it.
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
