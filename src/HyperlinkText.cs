/*
 * Turns a TextMeshPro label into a link. Init sets the label's text and color and stores the
 * target, and a click hands that stored url to Process.Start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class HyperlinkText : MonoBehaviour
{
    string url;
    public void Init(string text, string url, Color color)
    {
        TMP_Text label= GetComponent<TMP_Text>();
        label.text = text;
        label.color = color;
        this.url = url;
    }

    public void OnClickHyperlinkText()
    {
        Debug.Log("OnClickHyperlinkText " + url);
        System.Diagnostics.Process.Start(url);
    }
}
