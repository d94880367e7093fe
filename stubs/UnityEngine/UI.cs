// Stands in for UnityEngine.UI: the widgets as plain state holders with their events. There is no
// layout and no drawing; a value set from code raises the widget's event, as in Unity.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public Material material;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;

        public Image image
        {
            get { return targetGraphic as Image; }
            set { targetGraphic = value; }
        }

        /// <summary>The enabled selectables on active objects.</summary>
        public static List<Selectable> allSelectables =>
            PlayerLoop.behaviours.OfType<Selectable>().Where(s => !s.destroyed && s.enabled && s.gameObject.activeInHierarchy).ToList();

        public void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.currentSelectedGameObject = gameObject;
            }
        }

        // Navigation follows the layout, and there is none: there is no neighbour in any direction.
        public Selectable FindSelectableOnLeft() => null;
        public Selectable FindSelectableOnRight() => null;
        public Selectable FindSelectableOnUp() => null;
        public Selectable FindSelectableOnDown() => null;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        public ToggleGroup group;
        private bool on;

        /// <summary>A change raises onValueChanged; switching on turns the other toggles of the group off.</summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (value == on)
                {
                    return;
                }
                on = value;
                if (value && group != null)
                {
                    foreach (Toggle other in group.ActiveToggles().Where(t => t != this).ToArray())
                    {
                        other.isOn = false;
                    }
                }
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        /// <summary>The toggles of this group on active objects that are on.</summary>
        public IEnumerable<Toggle> ActiveToggles()
        {
            return PlayerLoop.behaviours.OfType<Toggle>().Where(t => t.group == this && t.isOn && !t.destroyed && t.enabled && t.gameObject.activeInHierarchy);
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue;
        public float maxValue = 1;
        private float current;

        /// <summary>Kept between minValue and maxValue; a change raises onValueChanged.</summary>
        public float value
        {
            get { return current < minValue ? minValue : current > maxValue ? maxValue : current; }
            set
            {
                float clamped = value < minValue ? minValue : value > maxValue ? maxValue : value;
                if (clamped != this.value)
                {
                    current = clamped;
                    onValueChanged.Invoke(clamped);
                }
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public float value;
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public Graphic placeholder;
        private string current = "";

        /// <summary>A change raises onValueChanged.</summary>
        public string text
        {
            get { return current; }
            set
            {
                string v = value ?? "";
                if (v != current)
                {
                    current = v;
                    onValueChanged.Invoke(v);
                }
            }
        }

        /// <summary>There is no keyboard: focusing only selects the field.</summary>
        public void ActivateInputField()
        {
            Select();
        }
    }

    public class LayoutGroup : UIBehaviour
    {
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize,
        }

        public FitMode verticalFit;
    }
}
