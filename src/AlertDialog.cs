/*
 * Builds and shows an alert from a prefab loaded from Resources. The nested Builer instantiates
 * the prefab, takes its AlertDialog component and passes each chained setter on to the private
 * setters, which fill in text and switch on the panels and buttons they need. Create returns the
 * dialog in its prefab state, and Show activates it. Each positive or negative button gets
 * DefaultClickEvent after any caller listener, so a click runs the caller's action first and then
 * destroys the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class AlertDialog : MonoBehaviour
{
    public TMP_Text titleText;
    public TMP_Text messsageText;
    public GameObject buttonPanel;
    public Button positiveButton;
    public Button negativeButton;
    public Button linkTextButton;

    void SetTitle(string title)
    {
        titleText.text = title;
    }

    void SetMessage(string msg)
    {
        messsageText.text = msg;
    }

    /// <summary>
    /// Activates the link button and adds a listener that passes url to
    /// System.Diagnostics.Process.Start. Each call adds one more listener, so two calls on one
    /// dialog make a click start both urls.
    /// </summary>
    void SetLinkMessage(string text, string url)
    {
        linkTextButton.gameObject.SetActive(true);
        linkTextButton.GetComponentInChildren<TMP_Text>().text = text;
        linkTextButton.onClick.AddListener(() =>
        {
            System.Diagnostics.Process.Start(url);
        });
    }

    /// <summary>
    /// Turns on the shared button panel as well as this button, so a dialog with no buttons set
    /// keeps the panel state the prefab has. A null listener is skipped, and DefaultClickEvent is
    /// added last so the caller's listener runs before the dialog is destroyed.
    /// </summary>
    void SetPositiveButton(string text, UnityAction onClickListener)
    {
        buttonPanel.SetActive(true);
        positiveButton.gameObject.SetActive(true);
        positiveButton.enabled = true;
        positiveButton.GetComponentInChildren<TMP_Text>().text = text;

        if (onClickListener != null)
        {
            positiveButton.onClick.AddListener(onClickListener);
        }

        positiveButton.onClick.AddListener(DefaultClickEvent);

    }

    void SetNegativeButton(string text, UnityAction onClickListener)
    {
        buttonPanel.SetActive(true);
        negativeButton.gameObject.SetActive(true);
        negativeButton.enabled = true;
        negativeButton.GetComponentInChildren<TMP_Text>().text = text;

        if (onClickListener != null)
        {
            negativeButton.onClick.AddListener(onClickListener);
        }

        negativeButton.onClick.AddListener(DefaultClickEvent);

    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the object at once, because Destroy only removes it at the end of the frame.
    /// </summary>
    public void Dismiss()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    void DefaultClickEvent()
    {
        Dismiss();
    }

    /// <summary>
    /// The constructor already instantiates the prefab, so each new Builer creates a dialog object
    /// even if Show is never called.
    /// </summary>
    public class Builer
    {
        AlertDialog ad;
        public Builer()
        {
            GameObject co = CreateObj();
            ad = co.GetComponent<AlertDialog>();
        }


        GameObject CreateObj()
        {
            // Resources.Load returns null when nothing is at this path, and Instantiate then
            // throws.
            return (GameObject)Instantiate(Resources.Load("Prefab/AlertDialogCanvas"));
        }

        public Builer SetTitle(string title)
        {
            ad.SetTitle(title);
            return this;
        }

        public Builer SetMessage(string msg)
        {
            ad.SetMessage(msg);
            return this;
        }

        public Builer SetLinkMessage(string msg, string url)
        {
            ad.SetLinkMessage(msg, url);
            return this;
        }

        /// <summary>
        /// The listener defaults to null here, unlike SetNegativeButton, so an OK button can be
        /// added with its text alone.
        /// </summary>
        public Builer SetPositiveButton(string text, UnityAction onClickListener = null)
        {
            ad.SetPositiveButton(text, onClickListener);
            return this;
        }

        public Builer SetNegativeButton(string text, UnityAction onClickListener)
        {
            ad.SetNegativeButton(text, onClickListener);
            return this;
        }

        /// <summary>
        /// Returns the dialog without activating it; the caller must call Show on it to display it.
        /// </summary>
        public AlertDialog Create()
        {
            return ad;
        }

        public AlertDialog Show()
        {
            ad.Show();
            return ad;
        }
    }
}
