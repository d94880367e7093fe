/*
 * Drives a video player widget built from components on this object and its children. Init(path)
 * finds those components, points the VideoPlayer at the file and prepares it, enabling the
 * controls only once preparation completes. Play toggles between play and pause, and Update moves
 * the progress bar as a 0 to 1 fraction. OnClickDown, OnClickUp and StartSeekVideo seek to the
 * bar's position. OnEnable resets the player whenever the object is shown again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using System;

public class VideoController : MonoBehaviour
{
    Text videoName;
    RawImage view;
    VideoPlayer vp;
    Button playButton;
    Image playButtonIcon;
    Slider progressBar;
    bool videoSeekWasPlaying;
    float totalTime;

    public bool isPlaying
    { get { return vp.isPlaying; } }


    private void OnEnable()
    {
        // vp is only set by Init, so an enable before Init skips the reset.
        if (vp != null)
        {
            playButtonIcon.sprite = Resources.Load<Sprite>("Image/play");
            progressBar.value = 0;
            vp.Stop();
            vp.Prepare();
        }
    }

    private void Update()
    {
        if (vp != null && vp.isPlaying)
        {
            // Fraction of frames played: frame 150 of 300 gives 0.5.
            progressBar.value = (float)vp.frame / vp.frameCount;
        }
    }

    private void Init()
    {
        videoName = GetComponentInChildren<Text>(true);
        view = GetComponent<RawImage>();
        vp = GetComponent<VideoPlayer>();
        playButton = GetComponentInChildren<Button>(true);
        // Takes the second Image found under the button as the icon, so the button needs at least
        // two.
        playButtonIcon = playButton.GetComponentsInChildren<Image>(true)[1];
        progressBar = GetComponentInChildren<Slider>(true);
        view.texture = vp.targetTexture;
    }

    public void Init(string path)
    {
        // A null or empty path hides the widget and skips setup.
        if (path == null || path == "")
        {
            gameObject.SetActive(false);
            return;
        }

        Init();
        if (videoName != null)
        {
            // Shows the last path part, split on backslashes if any are present and otherwise on
            // slashes, so C:\v\a.mp4 gives a.mp4.
            if (path.Contains(@"\"))
                videoName.text = path.Split('\\')[path.Split('\\').Length - 1];
            else
                videoName.text = path.Split('/')[path.Split('/').Length - 1];
        }

        gameObject.SetActive(true);
        playButton.interactable = false;
        progressBar.interactable = false;

        vp.url = "file://" + path;
        // Each Init adds both handlers again. prepareCompleted removes itself after it fires, but
        // loopPointReached stays.
        vp.prepareCompleted += OnPrepareComplete;
        vp.loopPointReached += OnVideoFinish;
        vp.Prepare();
    }

    public void Play()
    {
        if (vp.isPlaying)
        {
            playButtonIcon.sprite = Resources.Load<Sprite>("Image/play");
            vp.Pause();
        }
        else
        {
            playButtonIcon.sprite = Resources.Load<Sprite>("Image/pause");
            // Stop comes first so the replay begins at the first frame.
            if (progressBar.value == 1)
                vp.Stop();

            vp.Play();
        }
    }

    public void OnPrepareComplete(VideoPlayer vp)
    {
        // Length in seconds, used to turn the bar fraction into a seek time: 300 frames at 30 fps
        // give 10.
        totalTime = (float)vp.frameCount / vp.frameRate;
        progressBar.value = 0;
        progressBar.maxValue = 1;
        playButton.interactable = true;
        progressBar.interactable = true;
        vp.prepareCompleted -= OnPrepareComplete;
    }

    public void OnVideoFinish(VideoPlayer vp)
    {
        playButtonIcon.sprite = Resources.Load<Sprite>("Image/play");
        // The bar stops a frame short of 1; the finish puts it at the end, so Play restarts.
        progressBar.value = 1;
    }

    public void OnClickDown()
    {
        // Remembers the play state so the seek resumes playback only if the video was playing.
        videoSeekWasPlaying = vp.isPlaying;
        vp.Stop();
        vp.time = progressBar.value * totalTime;
    }

    public void OnClickUp()
    {
        StartCoroutine(StartSeekVideo());
    }

    IEnumerator StartSeekVideo()
    {
        // Set again because the bar may have moved between press and release. The loop then waits
        // frame by frame until preparation ends before resuming.
        vp.time = progressBar.value * totalTime;
        vp.Prepare();
        yield return null;

        while (!vp.isPrepared)
            yield return null;

        if (videoSeekWasPlaying)
            vp.Play();
    }
}
