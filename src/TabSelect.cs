/*
 * Adds Tab and Shift+Tab keyboard focus movement between UI Selectables. It checks for the key
 * each frame and moves the current EventSystem's selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class TabSelect : MonoBehaviour
{

    EventSystem eventSystem;

	// Use this for initialization
	void Start () {
        // Cached once at Start. If another EventSystem becomes current later, this component keeps
        // using the first one.
        eventSystem = EventSystem.current;
	}

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            Selectable select = null;
            Selectable current = null;

            // A selected object that is inactive in the hierarchy is treated as no selection.
            if (eventSystem.currentSelectedGameObject != null &&
                eventSystem.currentSelectedGameObject.activeInHierarchy)
            {
                current = eventSystem.currentSelectedGameObject.GetComponent<Selectable>();
            }

            if (current != null)
            {
                // Shift moves backward, trying the left neighbour and then the one above. Without
                // Shift it tries right, then down. Neighbours come from each Selectable's
                // navigation setup.
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    select = current.FindSelectableOnLeft();
                    if ( select == null )
                    {
                        select = current.FindSelectableOnUp();
                    }
                }
                else
                {
                    select = current.FindSelectableOnRight();
                    if ( select == null )
                    {
                        select = current.FindSelectableOnDown();
                    }
                }
            }
            else if (Selectable.allSelectables.Count > 0)
            {
                select = Selectable.allSelectables[0];
            }

            if (select != null)
            {
                select.Select();
            }


        }
    }
}
