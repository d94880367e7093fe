/*
 * Plays back a list of recorded joint rotations on an avatar, one sample per 0.01 seconds of
 * scaled time. Update adds deltaTime times speed to elapsedTime and turns it into the sample index
 * current. Rotation applies that sample and checks whether the window between the start and end
 * fractions is done. Init calls into the avatar, so it can only run once the avatar exists, either
 * found in Awake or finished by the CreateAvatar coroutine. Play, Pause, Stop, Seek and the
 * fast-forward and rewind calls all move the shared elapsedTime and current pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoxiEnum;

public class AvatarShowcaseController : MonoBehaviour
{
    /// <summary>
    /// Seconds per sample: the index is elapsedTime / 0.01, so 1.5 s of playback maps to sample
    /// 150.
    /// </summary>
    private const float SamplingRate = 0.01f;
    /// <summary>
    /// Sample count of the loaded list; set by Init.
    /// </summary>
    private int max = -1;
    private float speed = 1;
    /// <summary>
    /// Fraction of the sample count where playback ends, e.g. 200 samples with 0.5 stops before
    /// sample 100.
    /// </summary>
    private float endPoint = 1;
    public Action onPlayAvatarFinish;
    public RenderTexture MainTexture
    {
        get
        {
            return mCamera.targetTexture;
        }
    }

    public float Progress
    {
        get
        {
            // Because Rotation increments current after applying a sample, this is the next sample
            // over the count, e.g. 50 of 200 gives 0.25.
            return (float)current / max;
        }
    }

    public bool IsRepeatMode
    {
        get;
        set;
    }
    public bool IsPlaying
    {
        get
        {
            return isPlaying;
        }
    }
    private Camera mCamera;
    private Quaternion[][] upperQ;
    private Quaternion[][] lowerQ;
    private List<Dictionary<MoxiPosition, Quaternion>> motionDataList;

    private bool isPlaying;
    private int current;
    private float elapsedTime;
    private float startPoint;

    public Transform avatarBornPosition;

    private Avatar avatar;

    private Action OnCreateAvatarComplete;
    private void Awake()
    {
        // Passing true also finds a camera on an inactive child.
        mCamera = GetComponentInChildren<Camera>(true);
        InitAvatar();
    }

    private void InitAvatar()
    {
        // With no born position, the Avatar on this object is used; otherwise one is loaded
        // asynchronously and avatar stays null until the coroutine finishes.
        if (avatarBornPosition == null)
        {
            avatar = gameObject.GetComponent<Avatar>();
        }
        else
        {
            StartCoroutine(CreateAvatar());
        }
        IsRepeatMode = false;
    }

    public void CreateAvatar(Transform bornPosition, Action OnCreateAvatarComplete)
    {
        avatarBornPosition = bornPosition;
        // The callback runs only after the prefab has loaded and been instantiated, at least one
        // frame later.
        this.OnCreateAvatarComplete = OnCreateAvatarComplete;
        StartCoroutine(CreateAvatar());
    }

    public void DestroyAvatar()
    {
        if (avatar != null && avatar.gameObject != null)
        {
            Stop();
            Destroy(avatar.gameObject);
        }
    }

    private IEnumerator CreateAvatar()
    {
        ResourceRequest task = Resources.LoadAsync("Prefab/Avatar");
        yield return task;
        // The instance is parented under avatarBornPosition, and an AvatarController is added
        // before the completion callback runs.
        avatar = (Instantiate(task.asset, avatarBornPosition) as GameObject).GetComponent<Avatar>();
        avatar.gameObject.AddComponent<AvatarController>();
        OnCreateAvatarComplete?.Invoke();
    }

    private void Update()
    {
        if (isPlaying)
        {
            elapsedTime += Time.deltaTime * speed;
            // The index is recomputed from time each frame, so samples can be skipped: at speed 2
            // a 0.016 s frame adds 0.032 s and jumps about 3 samples.
            current = (int)(elapsedTime / SamplingRate);
            Rotation();

        }
    }
    public void Init(List<Dictionary<MoxiPosition, Quaternion>> dataList, InitialPose pose)
    {
        // Stopping first keeps the previous list's index and time from carrying into the new data.
        Stop();
        motionDataList = dataList;
        max = motionDataList.Count;
        avatar.ChangePose(pose);
        ResetAvatar();
        // Applying sample 0 right away shows the first pose before Play is called.
        Seek(0);
    }

    public void Play()
    {
        isPlaying = true;
        // Converts the start fraction to seconds, e.g. 0.25 * 200 * 0.01 = 0.5 s. Time is only
        // raised to it, so resuming past the start keeps the current position.
        var startTime =  this.startPoint * max * SamplingRate;
        if(elapsedTime < startTime)
        {
            elapsedTime = startTime;
        }
    }

    public void Pause()
    {
        isPlaying = false;
    }

    public void Stop()
    {
        isPlaying = false;
        // Resets to zero, not to the start point; a later Play raises the time to the start point.
        current = 0;
        elapsedTime = 0;
    }

    public void Seek(float p)
    {
        // p is a fraction of the list: with 200 samples Seek(0.5) gives index 100 and 1.0 s, and
        // Rotation then applies sample 100 and leaves current at 101.
        current = (int)(max * p);
        elapsedTime = current * SamplingRate;
        Rotation();
    }

    public void SetStartPoint(float point)
    {
        startPoint = point;
    }

    public void SetEndPoint(float point)
    {
        endPoint = point;
    }

    public void SetSpeed(float speed)
    {
        this.speed = speed;
    }
    public void FastForward()
    {
        // Jumps one second, i.e. 100 samples; no pose is applied here, so the avatar only moves on
        // the next Update while playing.
        elapsedTime += 1;
        current = (int)(elapsedTime / SamplingRate);
    }

    public void FastRewind()
    {
        elapsedTime -= 1;
        if (elapsedTime < 0)
            elapsedTime = 0;
        current = (int)(elapsedTime / SamplingRate);
    }

    public void RotateAvatar(float y)
    {
        avatar.RotateAvatar(y);
    }
    public void ResetAvatar()
    {
        avatar.ResetAvatar();
    }
    private void Rotation()
    {
        // Applies samples while the index is below max * endPoint. Otherwise time goes back to the
        // start point; in repeat mode isPlaying stays true, so the next Update plays from there
        // again.
        if (current < (max * endPoint))
        {
            avatar.Rotation(motionDataList[current]);
            current += 1;
        }
        else
        {
            elapsedTime = startPoint * max * SamplingRate;

            if (!IsRepeatMode)
            {
                isPlaying = false;
                onPlayAvatarFinish?.Invoke();
            }
        }
    }

    private void MoveCamera(InitialPose pose)
    {
        switch (pose)
        {
            case InitialPose.N_Pose:
            case InitialPose.Lie_down:
                this.mCamera.transform.position = Vector3.zero;
                this.mCamera.transform.localEulerAngles = Vector3.zero;
                break;
            case InitialPose.Sit:
                this.mCamera.transform.position = new Vector3(0, 0, 1);
                this.mCamera.transform.localEulerAngles = new Vector3(-90, 0, 0);
                break;
        }
    }
}
