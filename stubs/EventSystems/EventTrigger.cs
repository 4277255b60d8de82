// Stand-in for UnityEngine.EventSystems.EventTrigger (Unity UI): a list of entries, each an event type
// and a callback; a pointer event sent to the trigger raises the entries of its type.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4
    }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> _triggers = new List<Entry>();

        public List<Entry> triggers
        {
            get => _triggers;
            set => _triggers = value;
        }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            // As with Unity's event dispatch, a disabled trigger or one on an inactive object hears nothing.
            if (!isActiveAndEnabled)
                return;
            foreach (var entry in _triggers.ToList())
            {
                if (entry.eventID == id)
                    entry.callback?.Invoke(eventData);
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);

        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
    }
}
