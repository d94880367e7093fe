/*
 * Lets a UI element be dragged by the pointer. Start adds BeginDrag and Drag entries to an
 * EventTrigger, creating one if none exists, and each drag moves the RectTransform by the mouse
 * movement since the previous event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Dragable : MonoBehaviour
{
    private Vector3 prePosition;

    void Start()
    {
        EventTrigger eventTrigger = gameObject.GetComponent<EventTrigger>();
        if (eventTrigger == null)
        {
            eventTrigger = gameObject.AddComponent<EventTrigger>();
        }
        
        EventTrigger.Entry begin = new EventTrigger.Entry
        {
            eventID = EventTriggerType.BeginDrag,
            callback = new EventTrigger.TriggerEvent()
        };
        begin.callback.AddListener(this.OnDragBegin);
        eventTrigger.triggers.Add(begin);

        EventTrigger.Entry drag = new EventTrigger.Entry
        {
            eventID = EventTriggerType.Drag,
            callback = new EventTrigger.TriggerEvent()
        };
        drag.callback.AddListener(this.OnDrag);
        eventTrigger.triggers.Add(drag);
    }

    public void OnDragBegin(BaseEventData p)
    {
        // Records the start point so the first Drag measures from here and not from an earlier
        // drag.
        prePosition = Input.mousePosition;
    }

    public void OnDrag(BaseEventData p)
    {
        var mousePos = Input.mousePosition;
        // Screen-space delta: a move from (100,200) to (110,195) translates the element by
        // (10,-5).
        var delta = mousePos - prePosition;
        prePosition = mousePos;

        RectTransform rectTr = GetComponent<RectTransform>();
        rectTr.Translate(delta);
    }
}
