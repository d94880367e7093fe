/*
 * Shows one of two text and color pairs on a button's child Text, depending on a flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class KinmasButton : MonoBehaviour
{
    Button button;
    Text text;

    public string EnableText = "";
    public string DisableText = "";
    public Color EnableTextColor;
    public Color DisableTextColor;
    bool isEnable = true;

    void Awake()
    {
        button = GetComponent<Button>();
        text = button.GetComponentInChildren<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        // Reapplied every frame, so edits to the public fields show at once. SetEnable only flips
        // the flag and leaves the Button's interactable state alone.
        text.text = isEnable ? EnableText : DisableText;
        text.color = isEnable ? EnableTextColor : DisableTextColor;
    }

    public void SetEnable(bool isEnable)
    {
        this.isEnable = isEnable;
    }
}
