// Stands in for UnityEngine.EventSystems: UIBehaviour, EventSystem (the selected object),
// EventTrigger with its entries, EventTriggerType and BaseEventData. There is no pointer or keyboard,
// so nothing raises a trigger but the caller.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    /// <summary>The one enabled on an active object is current, as in Unity.</summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; internal set; }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }

    public class BaseEventData
    {
    }

    public enum EventTriggerType
    {
        Scroll = 7,
        BeginDrag = 13,
        Drag = 5,
    }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();
    }
}
