/*
 * Labels one body angle position on the report avatar and draws a line from the label to the
 * matching joint. Start finds the joint under the object named "ReportAvatar" by the enum value's
 * name, caches the child LineRenderer and sets the label text. Update then redraws the line every
 * frame. SetAngle, SetNoAngle and SetScores fill the angle and score texts, and the score color is
 * chosen by level.
 */
using MoxiEnum;
using TMPro;
using UnityEngine;

public class ReportDalnetroAnglePositionView : MonoBehaviour {

    public AnglePosition anglePosition;
    public TMP_Text anglePositionText;

    public TMP_Text angleText;

    public TMP_Text angle;

    public TMP_Text scoresText;

    public TMP_Text scores;

    private Transform point;

    private LineRenderer line;

    private void Start() {
        // This needs an active object named "ReportAvatar" with a child named exactly like the
        // enum value; otherwise Find returns null and Start throws.
        point = GameObject.Find("ReportAvatar").transform.Find(anglePosition.ToString()).transform;
        line = GetComponentInChildren<LineRenderer>();
        InitText();
    }

    private void Update() {
        // The line is reset every frame so that it follows both the label and the joint as they
        // move.
        line.SetPositions(new Vector3[] {
            transform.position, point.position
        });
    }

    private void InitText() {
        // A position not listed in this switch keeps whatever label text the prefab already has.
        switch (anglePosition) {
            case AnglePosition.Neck:
                anglePositionText.text = "頸";
                break;
            case AnglePosition.UpperTrunk:
                anglePositionText.text = "上核";
                break;
            case AnglePosition.LeftShoulder:
                anglePositionText.text = "左肩";
                break;
            case AnglePosition.LeftElbow:
                anglePositionText.text = "左肘";
                break;
            case AnglePosition.RightShoulder:
                anglePositionText.text = "右肩";
                break;
            case AnglePosition.RightElbow:
                anglePositionText.text = "右肘";
                break;
            case AnglePosition.Lateralbending:
                anglePositionText.text = "側核";
                break;
            case AnglePosition.LowerTrunk:
                anglePositionText.text = "下核";
                break;
            case AnglePosition.LeftHip:
                anglePositionText.text = "左髖";
                break;
            case AnglePosition.LeftKnee:
                anglePositionText.text = "左膝";
                break;
            case AnglePosition.RightHip:
                anglePositionText.text = "右髖";
                break;
            case AnglePosition.RightKnee:
                anglePositionText.text = "右膝";
                break;
            case AnglePosition.LeftAnkle:
                anglePositionText.text = "左踝";
                break;
            case AnglePosition.RightAnkle:
                anglePositionText.text = "右踝";
                break;
        }
    }

    public void SetAngle(float angle) {
        // The format keeps at most one decimal; for example 45.26 shows as "45.3°" and 90 shows as
        // "90°".
        this.angle.text = string.Format("{0:0.#}°", angle);
    }

    public void SetNoAngle() {
        this.angle.text = "-";
    }

    public void SetScores(float scores, int level) {
        // Levels 1 to 3 each get their own color, and any other level stays black.
        Color color = Color.black;
        switch (level) {
            case 1:
                color = new Color(0f, .78431372549019607843137254901961f,
                    .32549019607843137254901960784314f);
                break;
            case 2:
                color = new Color(.11764705882352941176470588235294f, .56470588235294117647058823529412f, 1);
                break;
            case 3:
                color = new Color(1, .09019607843137254901960784313725f, .26666666666666666666666666666667f);
                break;
        }
        this.scores.color = color;
        this.scores.text = $"{scores}" ?? "";
    }
}
