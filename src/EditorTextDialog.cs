/*
 * A single-use text-entry dialog, created from a prefab loaded from Resources and configured
 * through the nested Builer, whose setters forward to the dialog's private setters and return the
 * builder for chaining. Configuring either button turns on the button panel and that button, sets
 * its label and adds listeners. The positive listener receives the input field's text as it is at
 * click time. Each configured button also gets DefaultClickEvent, added after the caller's
 * listener, so a click dismisses the dialog. Show activates the object and focuses the input, and
 * Dismiss deactivates and destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class EditorTextDialog : MonoBehaviour
{
    public Text titleText;
    public InputField inputField;
    public GameObject buttonPanel;
    public Button positiveButton;
    public Button negativeButton;

    private void SetTitle(string title)
    {
        titleText.text = title;
    }

    /// <summary>
    /// Assumes the input field's placeholder graphic is a Text; any other graphic type makes the
    /// cast throw.
    /// </summary>
    private void SetPlaceholder(string msg)
    {
        ((Text)inputField.placeholder).text = msg;
    }

    private void SetOnTextValueChange(UnityAction<string> onChangeEvent)
    {
        inputField.onValueChanged.AddListener(onChangeEvent);
    }

    private void SetPositiveButton(string text, UnityAction<string> onClickListener)
    {
        buttonPanel.SetActive(true);
        positiveButton.gameObject.SetActive(true);
        positiveButton.enabled = true;

        positiveButton.GetComponentInChildren<Text>().text = text;
        if (onClickListener != null)
            positiveButton.onClick.AddListener(delegate { onClickListener(inputField.text); });

        positiveButton.onClick.AddListener(DefaultClickEvent);
    }

    private void SetNegativeButton(string text, UnityAction onClickListener)
    {
        buttonPanel.SetActive(true);
        negativeButton.gameObject.SetActive(true);
        negativeButton.enabled = true;

        negativeButton.GetComponentInChildren<Text>().text = text;
        if (onClickListener != null)
            negativeButton.onClick.AddListener(onClickListener);

        negativeButton.onClick.AddListener(DefaultClickEvent);
    }

    public void Show()
    {
        gameObject.SetActive(true);

        // Select plus ActivateInputField give the field keyboard focus, so the user can type
        // without clicking it first.
        inputField.Select();
        inputField.ActivateInputField();
    }

    public void Dismiss()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    private void DefaultClickEvent()
    {
        Dismiss();
    }

    public string GetInputText()
    {
        return inputField.text;
    }

    public class Builer
    {
        private EditorTextDialog etd;

        public Builer()
        {
            // The prefab copy is instantiated when the builder is constructed, so the dialog
            // object is in the scene before Show is called.
            var obj = CreateObj();
            etd = obj.GetComponent<EditorTextDialog>();
        }

        private GameObject CreateObj()
        {
            return (GameObject)Instantiate(Resources.Load("Prefab/EditorTextDialogCanvas"));
        }

        public Builer SetTitle(string title)
        {
            etd.SetTitle(title);
            return this;
        }

        public Builer SetPlaceholder(string msg)
        {
            etd.SetPlaceholder(msg);
            return this;
        }

        public Builer SetOnTextValueChange(UnityAction<string> onChangeEvent)
        {
            etd.SetOnTextValueChange(onChangeEvent);
            return this;
        }

        public Builer SetPositiveButton(string text, UnityAction<string> onClickListener)
        {
            etd.SetPositiveButton(text, onClickListener);
            return this;
        }

        public Builer SetNegativeButton(string text, UnityAction onClickListener)
        {
            etd.SetNegativeButton(text, onClickListener);

            return this;
        }

        public Builer AddComponent(System.Type type)
        {
            etd.gameObject.AddComponent(type);
            return this;
        }

        /// <summary>
        /// Returns the configured dialog without showing it; the caller must call Show on it later.
        /// </summary>
        public EditorTextDialog Create()
        {
            return etd;
        }

        public EditorTextDialog Show()
        {
            etd.Show();
            return etd;
        }
    }

}
