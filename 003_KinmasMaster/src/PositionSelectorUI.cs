using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a toggle label in material while off and in defaultMaterial while on.
/// </summary>
public class PositionSelectorUI : MonoBehaviour
{
    public Material defaultMaterial;
    public Material material;

    private Toggle toggle;
    private Text label;

    private void Start()
    {
        toggle = GetComponentInChildren<Toggle>();
        label = GetComponentInChildren<Text>();

        // Set before the listener is attached, so it is right when the toggle starts off but not
        // when it starts on.
        label.material = material;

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
