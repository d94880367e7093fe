/*
 * Shows one recorded exercise in a RawImage, either as an avatar animation or as a video, with a
 * play/pause button, a progress slider, trim sliders and drag-to-rotate. The public Init overloads
 * resolve a display name and video path from database records. The private Init then wires both
 * players and their finish callbacks. Each frame, Update copies the active player's progress to
 * the slider unless the user is dragging it, and rotates the avatar during a rotate drag. Play,
 * pause, seek and trim calls go to asc or vsc according to mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Linq;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using KinmasMaster.Models;
using MoxiEnum;

public class ShowcaseUI : MonoBehaviour {

    public enum Mode {
        Avatar,
        Video,
    }

    public Mode mode;

    // 再生するコンテンツ

    public VideoShowcaseController vsc;
    public AvatarShowcaseController asc;

    public GameObject controlBar;

    // UI

    Text nameText;
    RawImage view;
    Button playButton;
    Image playButtonIcon;
    Slider progressBar;
    public Slider startPoint;
    public Slider endPoint;

    /// <summary>
    /// Reads from the avatar player in Avatar mode and from the video player in any other mode.
    /// </summary>
    public float Progress {
        get {
            if (mode == Mode.Avatar) {
                return asc.Progress;
            } else {
                return vsc.Progress;
            }
        }
    }

    public bool isPlaying;
    bool isVideoExists;

    bool isSeeking;
    bool isPlayingBeforeSeek;

    bool isRotateAvatar;
    Vector3 prePosition;

    // Start is called before the first frame update
    void Start () {
        InitViw ();
    }

    // Update is called once per frame
    void Update () {
        UpdateProgress ();

        if (isRotateAvatar) {
            OnRotateAvatar ();
        }
    }

    /// <summary>
    /// Looks up the child UI and resets the trim sliders. It runs from Start and again on every
    /// Init, so both paths leave the sliders at 0. Control widgets come from controlBar when one is
    /// assigned, and otherwise from this object's own hierarchy.
    /// </summary>
    void InitViw () {
        nameText = GetComponentInChildren<Text> (true);
        view = GetComponent<RawImage> ();

        // プレイヤーのコントロールUI
        // Avatarプレビューの場合はControlBar
        if (controlBar != null) {
            playButton = controlBar.GetComponentInChildren<Button> (true);
            progressBar = controlBar.GetComponentInChildren<Slider> (true);
        } else {
            playButton = GetComponentInChildren<Button> (true);
            progressBar = GetComponentInChildren<Slider> (true);
        }
        // Takes the second Image in the button's hierarchy, which includes the button itself;
        // fewer than two Images makes this line throw.
        playButtonIcon = playButton.GetComponentsInChildren<Image> (true) [1];

        startPoint.value = 0;
        endPoint.value = 0;

        ChangeMode (mode);
    }

    /// <summary>
    /// Prefers the exercise record; the member record is used only when ExerciseRecord is null.
    /// </summary>
    public void Init (CombineRecord cr, List<Dictionary<MoxiPosition, Quaternion>> dataList) {
        if (cr.ExerciseRecord == null) {
            Init (cr.MemberRecord, dataList);
        } else {
            Init (cr.ExerciseRecord, dataList);
        }
    }

    public void Init (member_record_file info, List<Dictionary<MoxiPosition, Quaternion>> dataList) {
        string name = "";
        string videoFilePath = "";

        // Detail rows of data type 0 supply the name and rows of data type 3 supply the video
        // path; when several rows match, the last one wins. Example: "Squat_Upper.txt" with
        // clothing type 0 becomes "Squat" before normalizing.
        DBHelper.Instance.memberRecordFileDetailDao.GetByRecordId (info.member_id, info.record_file_id).ForEach (rfd => {
            if (rfd.data_type == 0) {
                switch (rfd.clothing_type) {
                    case 0:
                        name = KinmasUtil.NormalizeRecordName (rfd.file_name.Replace ("_Clothes.txt", "").Replace ("_Upper.txt", ""));
                        break;
                    case 1:
                        name = KinmasUtil.NormalizeRecordName (rfd.file_name.Replace ("_Pants.txt", "").Replace ("_Lower.txt", ""));
                        break;
                }
            }

            if (rfd.data_type == 3) {
                videoFilePath = FileUtil.GetFilePath (rfd);
            }
        });

        Init (name, dataList, (InitialPose) info.initial_pose_id, videoFilePath);
    }

    public void Init (site_exercise_info info, List<Dictionary<MoxiPosition, Quaternion>> dataList) {
        string path = "";
        // Uses the first detail row of data type 3 as the video. With no such row, the path stays
        // empty and the view records that no video exists.
        site_exercise_info_detail info_detail =
            DBHelper.Instance.siteExerciseInfoDetailDao.GetByExerciseId (info.site_id, info.site_exercise_id).Where (seid => seid.data_type == 3).FirstOrDefault ();

        if (info_detail != null) {
            path = FileUtil.GetFilePath (info_detail);
        }
        Init (info.exercise_name, dataList, (InitialPose) info.initial_pose_id, path);
    }

    /// <summary>
    /// Resets the view, hands the pose data and video path to the two players, and routes both
    /// finish events to OnPlayFinish so the button icon resets.
    /// </summary>
    private void Init (string name, List<Dictionary<MoxiPosition, Quaternion>> dataList, InitialPose initialPose, string videoPath) {
        InitViw ();

        nameText.text = name;
        asc.Init (dataList, initialPose);
        vsc.Init (videoPath);
        isVideoExists = videoPath != "";
        asc.onPlayAvatarFinish = OnPlayFinish;
        vsc.onVideoFinish = OnPlayFinish;
    }

    /// <summary>
    /// Pauses whatever was playing and shows the object again. Video mode without a video hides the
    /// object and leaves mode unchanged.
    /// </summary>
    public void ChangeMode (Mode mode) {

        Pause ();

        gameObject.SetActive (true);

        switch (mode) {
            case Mode.Avatar:
                this.mode = mode;

                // プレビューを変更
                view.texture = asc.MainTexture;
                break;
            case Mode.Video:
                if (!isVideoExists) {
                    // 動画用のViewなのに動画が存在しない場合は表示しない
                    gameObject.SetActive (false);
                } else {
                    this.mode = mode;
                    // プレビューを変更
                    view.texture = vsc.MainTexture;
                }
                break;
        }

        // This is only a visual reset; the next UpdateProgress overwrites it with the player's
        // actual progress.
        progressBar.value = 0;
    }

    public void OnClickPlayButton () {
        if (isPlaying) {
            Pause ();
        } else {
            // At the end of playback (value 1), the slider is rewound and the player is seeked to
            // 0 before playing again.
            if (progressBar.value == 1) {
                progressBar.value = 0;
                OnClickProgressBar ();
            }
            Play ();
        }
    }

    private void Play () {
        playButtonIcon.sprite = Resources.Load<Sprite> ("Image/pause");
        switch (mode) {
            case Mode.Avatar:

                asc.Play ();

                break;
            case Mode.Video:

                vsc.Play ();

                break;
        }

        isPlaying = true;
    }

    private void Pause () {
        playButtonIcon.sprite = Resources.Load<Sprite> ("Image/play");
        switch (mode) {
            case Mode.Avatar:

                asc.Pause ();

                break;
            case Mode.Video:

                vsc.Pause ();

                break;
        }

        isPlaying = false;
    }

    /// <summary>
    /// Skipped while seeking, so the player's progress does not overwrite the value the user is
    /// dragging.
    /// </summary>
    private void UpdateProgress () {
        if (isSeeking) {
            return;
        }

        float progress = 0f;

        switch (mode) {
            case Mode.Avatar:
                progress = asc.Progress;
                break;
            case Mode.Video:
                progress = vsc.Progress;
                break;
        }

        progressBar.value = progress;
    }

    // 再生終了
    private void OnPlayFinish () {
        playButtonIcon.sprite = Resources.Load<Sprite> ("Image/play");
        isPlaying = false;
    }

    // 再生位置を変更
    public void OnClickProgressBar () {
        switch (mode) {
            case Mode.Avatar:

                asc.Seek (progressBar.value);

                break;
            case Mode.Video:

                vsc.Seek (progressBar.value);

                break;
        }
    }

    // ドラッグ開始
    public void OnDragBegin () {
        isSeeking = true;
        // Remembers whether playback was running so OnDragEnd can resume it.
        isPlayingBeforeSeek = isPlaying;
        // 再生位置変更処理を追加
        // Sliderクリックでは動作しない
        progressBar.onValueChanged.AddListener (OnDrag);
        Pause ();
    }

    // ドラッグ中
    public void OnDrag (float p) {
        switch (mode) {
            case Mode.Avatar:

                asc.Seek (progressBar.value);
                break;
            case Mode.Video:

                vsc.Seek (progressBar.value);
                break;
        }
    }

    // ドラッグ終了
    public void OnDragEnd () {
        // Removes the listener added in OnDragBegin so later value changes stop seeking, then
        // resumes only if playback was running before the drag.
        isSeeking = false;
        progressBar.onValueChanged.RemoveListener (OnDrag);
        if (isPlayingBeforeSeek) {
            Play ();
        }
    }

    public void OnStartPointChange () {
        asc.SetStartPoint (startPoint.value);
        vsc.SetStartPoint (startPoint.value);
    }

    /// <summary>
    /// The end slider is measured from the end: a value of 0.25 sets the end point to 0.75.
    /// </summary>
    public void OnEndPointChange () {
        asc.SetEndPoint (1 - endPoint.value);
        vsc.SetEndPoint (1 - endPoint.value);
    }

    public void OnRotateAvatarBegin () {
        isRotateAvatar = true;
        // Zero marks that there is no previous sample, so the first OnRotateAvatar call only
        // records the mouse position.
        prePosition = Vector3.zero;
    }

    public void OnRotateAvatar () {
        if (this.mode == Mode.Avatar) {
            Vector3 newPos = Input.mousePosition;
            if (prePosition == Vector3.zero) {
                prePosition = newPos;
            } else {
                float rot = -(newPos - prePosition).x; // GameObjectを回転させるので、マイナスにする
                prePosition = newPos;

                // Example: moving the mouse from x 100 to x 110 between frames rotates the avatar
                // by -10.
                asc.RotateAvatar (rot);
            }

        }
    }

    public void OnRotateAvatarEnd () {
        isRotateAvatar = false;
    }

    /* UIイベント */
    public void OnClickMouseButton () {
        // Acts only in the frame the right mouse button goes down, and only in Avatar mode.
        if (Input.GetMouseButtonDown (1)) {
            if (this.mode == Mode.Avatar) {
                asc.ResetAvatar ();
            }
        }
    }

}
