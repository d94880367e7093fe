/*
 * Playback controls over a video run by VideoShowcaseController. Init loads the path, sizes the
 * video image to a 16:9 box at the panel's width and applies the repeat state. Each frame the
 * play/pause icon, progress slider and time text are refreshed from the controller. Button
 * handlers pass play, pause, seek, speed and loop changes to the controller. The control strip is
 * shown only while the pointer is over the video.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;

public class VideoControllPanel : MonoBehaviour
{
    public VideoShowcaseController vsc;
    public GameObject videoControlPanel;
    public TMP_Text videoTimeText;
    public RawImage videoContent;
    public Slider progressBar;
    public Button playButton;
    public ToggleGroup speedSelector;
    public TMP_Text speedText;
    public Button repeatButton;
    public Sprite playIcon;
    public Sprite pauseIcon;

    public Color repeatOnColor = Color.green;
    
    public Color repeatOffColor = Color.white;

    /// <summary>
    /// Repeat starts on. Init pushes this value to the controller and colours the button to match.
    /// </summary>
    bool IsRepeat = true;

    private void Update()
    {
        UpdatePlayButton();
        UpdateProgressBar();
        UpdateVideoTime();
    }

    public void Init(string path)
    {
        vsc.Init(path);

        var contentWidth = GetComponent<RectTransform>().rect.width;
        // Keeps a 16:9 shape at the panel's width, e.g. width 1600 gives 1600 / 16 * 9 = 900.
        var contentHeight = contentWidth / 16 * 9;
        videoContent.rectTransform.sizeDelta = new Vector2(contentWidth, contentHeight);

        vsc.SetLoop(IsRepeat);
        repeatButton.image.color = IsRepeat ? repeatOnColor : repeatOffColor;
    }

    void UpdatePlayButton()
    {
        playButton.image.sprite = vsc.IsPlaying ? pauseIcon : playIcon;
    }

    void UpdateProgressBar()
    {
        progressBar.value = vsc.Progress;

    }

    void UpdateVideoTime()
    {
        // The time text is optional. When it is null, the update is skipped.
        if( videoTimeText != null)
			videoTimeText.text = vsc.CurrentTimeText;
    }

    public void OnClickVideoPlayButton()
    {
        if (vsc.IsPlaying)
        {
            vsc.Pause();
        }
        else
        {
            vsc.Play();
        }


    }

    public void OnClickVideoFastForwardButton()
    {
        vsc.FastForward();
        // Refreshes the slider right away, so it shows the seek without waiting for the next
        // frame.
        UpdateProgressBar();
    }

    public void OnClickVideoFastRewindButton()
    {
        vsc.FastRewind();
        UpdateProgressBar();
    }

    public void OnClickSpeedButton()
    {
        speedSelector.gameObject.SetActive(true);
    }

    public void OnSpeedChange()
    {
        // Speed comes from the toggle's GameObject name with "x" removed, e.g. "1.5x" gives 1.5.
        // The same name becomes the label, and the selector hides once a speed is applied.
        foreach(var toggle in speedSelector.ActiveToggles().ToArray())
        {
            if( toggle.isOn)
            {
                vsc.SetSpeed(float.Parse(toggle.name.Replace("x","")));
                speedText.text = toggle.name;
                speedSelector.gameObject.SetActive(false);
            }
        }
    }

    public void OnClickRepeatButton()
    {
        // Flips the loop flag, sends it to the controller and recolours the button to show the new
        // state.
        IsRepeat = !IsRepeat;
        vsc.SetLoop(IsRepeat);
        repeatButton.image.color = IsRepeat ? repeatOnColor : repeatOffColor;
    }

    public void OnPointerEnterVideoPlayer()
    {
        videoControlPanel.SetActive(true);
    }

    public void OnPointerExitVideoPlayer()
    {
        videoControlPanel.SetActive(false);
    }
}
