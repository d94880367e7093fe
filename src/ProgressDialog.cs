/*
 * A busy indicator created from a prefab and configured through the nested Builder, whose setters
 * forward to private setters and return the builder. While it is active, Update spins the image 3
 * degrees clockwise each frame. Show hides the cancel button and starts a coroutine that reveals
 * it after 10 seconds. Pressing cancel runs the optional listener and then Dismiss, which stops
 * that coroutine and destroys the dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProgressDialog : MonoBehaviour
{
    public Image progressImg;
    public Text messsageText;
    public Button cancelButton;

    private Action onClickCancelListener;

    Coroutine timer;

    void Update()
    {
        progressImg.rectTransform.Rotate(0, 0, -3);
    }

    private void SetMessage(string msg)
    {
        messsageText.text = msg;
    }

    private void SetProgressImg(Sprite sprite)
    {
        progressImg.sprite = sprite;
    }

    private void SetOnClickCancelListener(Action action)
    {
        this.onClickCancelListener = action;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        // The cancel label is taken from the R string table each time the dialog is shown.
        cancelButton.GetComponentInChildren<TMP_Text>().text = R.r_string.cancel;
        cancelButton.gameObject.SetActive(false);
        timer = StartCoroutine(Timer());
    }

    public void Dismiss()
    {
        // Exceptions raised while stopping the timer or destroying the object are caught and
        // ignored.
        try
        {
            // Without Show there is no timer to stop; the dialog is still destroyed.
            if (timer != null)
            {
                StopCoroutine(timer);
            }
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
        catch
        {

        }
    }

    public void OnClickCancelButton()
    {
        onClickCancelListener?.Invoke();
        Dismiss();
    }

    IEnumerator Timer()
    {
        yield return new WaitForSeconds(10);
        cancelButton.gameObject.SetActive(true);
    }

    public class Builder
    {
        ProgressDialog pd;

        public Builder()
        {
            GameObject obj = CreateObj();
            pd = obj.GetComponent<ProgressDialog>();
        }

        GameObject CreateObj()
        {
            return (GameObject)Instantiate(Resources.Load("Prefab/ProgressDialogCanvas"));
        }

        public Builder SetMessage(string msg)
        {
            pd.SetMessage(msg);
            return this;
        }

        public Builder SetProgressImg(Sprite sprite)
        {
            pd.SetProgressImg(sprite);
            return this;
        }

        public Builder SetOnClickCancelListener(Action action)
        {
            pd.SetOnClickCancelListener(action);
            return this;
        }

        /// <summary>
        /// Returns the configured dialog without starting the timer; Show must still be called on
        /// it.
        /// </summary>
        public ProgressDialog Create()
        {
            return pd;
        }

        public ProgressDialog Show()
        {
            pd.Show();
            return pd;
        }
    }
}
