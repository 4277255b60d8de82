// Stand-in for UnityEngine.EventSystems.BaseEventData and PointerEventData (Unity UI): what a pointer
// event carries (screen position, the object under the pointer).
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        // Screen position of the pointer, in pixels.
        public Vector2 position { get; set; }

        // The object the pointer is over.
        public GameObject pointerEnter { get; set; }
    }
}
