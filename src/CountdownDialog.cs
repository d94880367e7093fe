/*
 * Displays a countdown from a prefab. The nested Builer instantiates it and sets the starting
 * count and finish listener, and Show activates it and starts the Countdown coroutine. The
 * coroutine ticks once per second, updating the text and playing the attached audio. It then
 * invokes the listener and destroys the dialog.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using System.Collections;

public class CountdownDialog : MonoBehaviour
{
    public TMP_Text countdownText;
    AudioSource audioSource;
    Action onCountdownFinishListener;
    Coroutine coroutine;
    int count;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();    
    }

    void SetCount(int count)
    {
        this.count = count;
        // A count of zero hides the text, and the coroutine's loop then runs no ticks.
        if(count == 0)
        {
            countdownText.enabled = false;
        }
        countdownText.text = count.ToString();
    }

    void SetCountdownFinishListener(Action listener)
    {
        onCountdownFinishListener = listener;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        coroutine = StartCoroutine(Countdown());
    }

    public void Dismiss()
    {
        // Stops the running coroutine before destroying, which depends on Show having set
        // coroutine.
        StopCoroutine(coroutine);
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    void DefaultClickEvent()
    {
        Dismiss();
    }

    IEnumerator Countdown()
    {
        yield return new WaitForEndOfFrame();
        // Post-decrement: a count of 3 runs three ticks, showing 2, 1 and 0 after one, two and
        // three seconds.
        while (count-- > 0)
        {
            yield return new WaitForSeconds(1f);
            countdownText.text = count.ToString();
            audioSource.Play();
        }

        // Lets the last tick's text reach the end of a frame before the listener runs and the
        // dialog is destroyed.
        yield return new WaitForEndOfFrame();
        onCountdownFinishListener?.Invoke();
        Dismiss();
    }

    public class Builer
    {
        CountdownDialog ad;
        public Builer()
        {
            GameObject co = CreateObj();
            ad = co.GetComponent<CountdownDialog>();
        }


        GameObject CreateObj()
        {
            return (GameObject)Instantiate(Resources.Load("Prefab/CountdownDialog"));
        }

        public Builer SetCountdown(int count)
        {
            ad.SetCount(count);
            return this;
        }

        public Builer SetCountdownFinishListener(Action listener)
        {
            ad.SetCountdownFinishListener(listener);
            return this;
        }

        public CountdownDialog Create()
        {
            return ad;
        }

        public CountdownDialog Show()
        {
            ad.Show();
            return ad;
        }
    }
}
