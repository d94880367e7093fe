/*
 * Shows one body position on the report, with its label, measured angle and score. Start finds the
 * matching point under the ReportAvatar object. Update then redraws the line from this view to
 * that point every frame. ReportDalnetroUI sets the values through SetAngle, SetNoAngle and
 * SetScores.
 */
using UnityEngine;
using UnityEngine.UI;
using MoxiEnum;
using TMPro;

public class ReportMelnoTixAnglePositionView : MonoBehaviour
{
    public AnglePosition anglePosition;
    public TMP_Text anglePositionText;
    public TMP_Text angleText;
    public TMP_Text angle;
    public TMP_Text scoresText;
    public TMP_Text scores;

    private Transform point;
    private LineRenderer line;

    void Start()
    {
        // The avatar child must be named exactly as the enum value; Find returns null if it is
        // missing.
        point = GameObject.Find("ReportAvatar").transform.Find(this.anglePosition.ToString()).transform;
        line = GetComponentInChildren<LineRenderer>();

        InitText();
    }

    void Update()
    {
        // Redrawn every frame so the line follows both ends as they move.
        line.SetPositions(new Vector3[] { this.transform.position, point.position });
    }

    private void InitText()
    {
        // Positions without a case keep the label text they already have.
        switch (anglePosition)
        {
            case AnglePosition.Neck: anglePositionText.text = "頸"; break;
            case AnglePosition.UpperTrunk: anglePositionText.text = "上核"; break;
            case AnglePosition.LeftShoulder: anglePositionText.text = "左肩"; break;
            case AnglePosition.LeftElbow: anglePositionText.text = "左肘"; break;
            case AnglePosition.RightShoulder: anglePositionText.text = "右肩"; break;
            case AnglePosition.RightElbow: anglePositionText.text = "右肘"; break;
            case AnglePosition.Lateralbending: anglePositionText.text = "側核"; break;
            case AnglePosition.LowerTrunk: anglePositionText.text = "下核"; break;
            case AnglePosition.LeftHip: anglePositionText.text = "左髖"; break;
            case AnglePosition.LeftKnee: anglePositionText.text = "左膝"; break;
            case AnglePosition.RightHip: anglePositionText.text = "右髖"; break;
            case AnglePosition.RightKnee: anglePositionText.text = "右膝"; break;
            case AnglePosition.LeftAnkle: anglePositionText.text = "左踝"; break;
            case AnglePosition.RightAnkle: anglePositionText.text = "右踝"; break;

        }
    }
    public void SetAngle(float angle)
    {
        // Shows up to one decimal, so 90 gives "90°" and 45.67 gives "45.7°".
        this.angle.text = string.Format("{0:0.#}°", angle);
    }
    public void SetNoAngle()
    {
        angle.text = "-";
    }
    /// <summary>
    /// 設定分數與等級顏色
    /// </summary>
    /// <param name="scores">分數</param>
    /// <param name="level">等級</param>
    public void SetScores(float scores, int level)
    {

        Color color = Color.black;

        // Levels 1 to 3 each get their own fixed color; any other level, including the 0 passed
        // for missing data, stays black.
        switch (level)
        {
            case 1:
                {
                    color = new Color(0f, 200 / 255f, 83 / 255f);
                    break;
                }
            case 2:
                {
                    color = new Color(30 / 255f, 144 / 255f, 1f);
                    break;
                }
            case 3:
                {
                    color = new Color(1f, 23 / 255f, 68 / 255f);
                    break;
                }
        }
        this.scores.color = color;
        this.scores.text = scores.ToString();

    }
}
