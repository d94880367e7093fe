/*
 * Binds one position row: a toggle whose label uses the default material when on and the row's own
 * material when off, plus one or two chart labels colored by SetColor. The owning list supplies
 * the default material, the colors and the change callback, and each toggle change is passed to
 * that callback after the label is restyled.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PositionItemView : MonoBehaviour
{
    private Material defaultMaterial;
    private Material material;

    public Toggle toggle;
    public Text label;

    public ChartLabel angleLabel1;
    public ChartLabel angleLabel2;

    private UnityAction<bool> onValueChanged;

    private void Start()
    {
        toggle.onValueChanged.AddListener((isOn) =>
        {
            if (isOn)
            {
                label.material = defaultMaterial;
            }
            else
            {
                label.material = material;
            }
            if (onValueChanged != null)
            {
                onValueChanged(isOn);
            }

        });
    }

    public void SetLabel(string str)
    {
        label.text = str;
    }

    /// <summary>
    /// color1 styles the label, the first chart label and both toggle graphics; color2 styles only
    /// the second chart label, which may be absent. The label stays in color1 whatever the toggle
    /// state until the toggle next changes.
    /// </summary>
    public void SetColor(Material color1, Material color2)
    {
        material = color1;
        label.material = material;
        angleLabel1.SetColor(color1);
        if (angleLabel2 != null)
        {
            angleLabel2.SetColor(color2);
        }
        toggle.targetGraphic.material = color1;
        toggle.graphic.material = color1;
    }

    public void SetDefaultColor(Material color)
    {
        defaultMaterial = color;
    }

    /// <summary>
    /// Replaces any earlier callback, so only the latest one is called.
    /// </summary>
    public void SetOnValueChanged(UnityAction<bool> onValueChanged)
    {
        this.onValueChanged = onValueChanged;
    }
}
