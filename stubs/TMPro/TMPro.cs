// Stands in for TextMesh Pro: TMP_Text (a UI text: text and, through Graphic, color) and
// TMP_InputField (text), as plain state holders.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
    }

    public class TMP_InputField : Selectable
    {
        public string text = "";
    }
}
