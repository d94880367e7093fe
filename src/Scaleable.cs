/*
 * Zooms a UI element with the mouse wheel. Start registers OnScroll for scroll events on an
 * EventTrigger, adding one if it is missing, and OnScroll adds the wheel axis to every scale axis,
 * clamped to 0.5–2.5.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Scaleable : MonoBehaviour
{
    const float Min_Scale = 0.5f;
    const float Max_Scale = 2.5f;

    // Use this for initialization
    void Start()
    {
        EventTrigger trigger = gameObject.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = gameObject.AddComponent<EventTrigger>();
        }
        EventTrigger.Entry entry = new EventTrigger.Entry { eventID = EventTriggerType.Scroll, callback = new EventTrigger.TriggerEvent() };
        entry.callback.AddListener(OnScroll);
        trigger.triggers.Add(entry);
    }

    public void OnScroll(BaseEventData p)
    {

        // The wheel amount is read from Input, not from the event data.
        float scole = Input.GetAxis("Mouse ScrollWheel");
        Vector3 local = GetComponent<RectTransform>().localScale;
        // Example: scale 2.4 with a wheel value of 0.2 gives 2.6, which snaps all three axes to
        // 2.5.
        local = local + Vector3.one * scole;
        if (local.x < Min_Scale || local.y < Min_Scale)
        {
            local = new Vector3(Min_Scale, Min_Scale, Min_Scale);
        }
        else if (local.x > Max_Scale || local.y > Max_Scale)
        {
            local = new Vector3(Max_Scale, Max_Scale, Max_Scale);
        }
        GetComponent<RectTransform>().localScale = local;
    }
}
