using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the slider's current value after the label's starting text, every frame.
/// </summary>
public class ScoreLine : MonoBehaviour
{
    Slider slider;
    Text label;

    string labelStr;

    // Start is called before the first frame update
    void Start()
    {
        slider = GetComponent<Slider>();
        label = GetComponentInChildren<Text>();
        labelStr = label.text;
    }

    // Update is called once per frame
    void Update()
    {
        label.text = $"{labelStr} {slider.value}";
    }
}
