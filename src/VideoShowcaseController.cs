/*
 * Wraps the VideoPlayer on the same object to play a local file or an http URL, report time and
 * progress, and limit playback to a start–end window given as fractions. Init sets the url and
 * prepares the player. OnPrepareComplete then records the frame count and duration, which Progress
 * and Seek depend on. A seek stops the player, sets the time and prepares again in a coroutine,
 * resuming only if the player was playing. Update pauses and raises finish once progress reaches
 * the end point, and the next Play then restarts from the start point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

public class VideoShowcaseController : MonoBehaviour
{
    public RenderTexture MainTexture { get { return vp.targetTexture; } }

    /// <summary>
    /// Starts at 1 so Progress can be computed before preparation sets the real frame count.
    /// </summary>
    private ulong max = 1;

    /// <summary>
    /// With the default of 1 the window runs to the last frame until SetEndPoint changes it.
    /// </summary>
    private float endPoint = 1;

    private VideoPlayer vp;

    private bool videoSeekWasPlaying;
    private bool restart;

    public Action onPrepareComplete;
    public Action onVideoFinish;

    public double CurrentTime
    {
        get { return vp != null ? vp.time : 0; }
    }

    public string CurrentTimeText
    {
        get
        {
            // For example, 3725.4 seconds is shown as 01:02:05.
            return string.Format("{0:00}:{1:00}:{2:00}", (int)(CurrentTime / 60 / 60), (int)(CurrentTime / 60) % 60, (int)(CurrentTime % 60));
        }
    }

    public bool IsPlaying
    {
        get { return vp != null ? vp.isPlaying : false; }
    }

    public float TotalTime { get; private set; }

    public float Progress
    {
        // The fraction of frames played. For example, frame 150 of 600 gives 0.25, which is then
        // compared with the start and end points.
        get { return vp != null ? (vp.frame / (float)max) : 0; }

    }

    void Update()
    {
        if (vp != null && vp.isPlaying && Progress >= endPoint)
        {
            vp.Pause();
            OnVideoFinish(vp);
        }
    }

    private void Init()
    {
        vp = GetComponent<VideoPlayer>();
        vp.targetTexture.Release();
    }

    public void Init(string path)
    {
        if (FileUtil.CheckFileExist(path))
        {
            Debug.Log(path);
            Init();
            vp.url = "file://"+path;
            vp.prepareCompleted += OnPrepareComplete;
            vp.loopPointReached += OnVideoFinish;
            vp.Prepare();
            // TotalTime is still 0 here on the first Init, so this seek sets the time to 0.
            Seek(0);
        }
        else
        {
            // A path that is not found on disk is used only if it contains "http". Otherwise
            // nothing is set up.
            if (path.Contains("http"))
            {
                Init();
                vp.url = path;
                vp.prepareCompleted += OnPrepareComplete;
                vp.loopPointReached += OnVideoFinish;
                vp.Prepare();
                Seek(0);
            }
        }
    }

    public void Play()
    {
        // After a finish, Play always seeks back to the start point. Otherwise it seeks only when
        // the position is before the start point.
        if (restart)
        {
            Seek(startPoint);
        }
        else
        {
            if (Progress < startPoint)
                Seek(startPoint);
        }

        vp.Play();
    }

    public void Pause()
    {
        vp.Pause();
    }

    public void Stop()
    {
        vp.Stop();
    }

    public void FastForward()
    {
        var ftime = CurrentTime + 5;
        // Clamped to TotalTime; set after Stop, which discards the position, as Seek does; the
        // coroutine re-prepares and resumes if it had been playing.
        videoSeekWasPlaying = vp.isPlaying;
        vp.Stop();
        vp.time = (ftime < TotalTime) ? ftime : TotalTime;
        StartCoroutine(StartSeekVideo());
    }

    public void FastRewind()
    {
        var rtime = CurrentTime - 5;
        videoSeekWasPlaying = vp.isPlaying;
        vp.Stop();
        vp.time = (rtime > 0) ? rtime : 0;
        StartCoroutine(StartSeekVideo());
    }

    public void SetSpeed(float speed)
    {
        if (vp.canSetPlaybackSpeed)
        {
            vp.playbackSpeed = speed;
        }
    }

    public void Seek(float p)
    {
        restart = false;
        videoSeekWasPlaying = vp.isPlaying;
        vp.Stop();
        // p is a fraction of TotalTime. For example, 0.5 of a 120-second video sets the time to 60
        // seconds.
        vp.time = p * TotalTime;
        StartCoroutine(StartSeekVideo());
    }

    public void SetLoop(bool enable)
    {
        vp.isLooping = enable;
    }

    private float startPoint;
    public void SetStartPoint(float point)
    {
        startPoint = point;
    }

    public void SetEndPoint(float point)
    {
        endPoint = point;
    }


    public void OnPrepareComplete(VideoPlayer vp)
    {
        Debug.Log(vp.width + "  " + vp.height);
        max = vp.frameCount;
        TotalTime = (float)vp.frameCount / vp.frameRate;
        // Unsubscribing keeps the Prepare calls made by later seeks from running this handler
        // again.
        vp.prepareCompleted -= OnPrepareComplete;
        if (onPrepareComplete != null)
            onPrepareComplete();
    }

    public void OnVideoFinish(VideoPlayer vp)
    {
        // Setting restart makes the next Play begin at the start point.
        restart = true;
        if (onVideoFinish != null)
            onVideoFinish();
    }

    private IEnumerator StartSeekVideo()
    {
        vp.Prepare();
        // Waits at least one frame, then keeps waiting until the player reports it is prepared.
        yield return null;
        while (!vp.isPrepared)
        {
            yield return null;
        }

        if (videoSeekWasPlaying)
            vp.Play();
    }
}
