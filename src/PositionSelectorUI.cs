/*
 * Keeps a toggle's label material in step with its state, using defaultMaterial when the toggle is
 * on and material when it is off.
 */
using UnityEngine;
using UnityEngine.UI;

public class PositionSelectorUI : MonoBehaviour
{
    public Material defaultMaterial;
    public Material material;

    private Toggle toggle;
    private Text label;

    private void Start()
    {
        // Both come from the first matching component, searching this object and then its
        // children; if either is missing, the next lines fail.
        toggle = GetComponentInChildren<Toggle>();
        label = GetComponentInChildren<Text>();

        // Set from the toggle's state before the listener is attached.
        label.material = toggle.isOn ? defaultMaterial : material;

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
        });
    }
}
