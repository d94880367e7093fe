/*
 * Moves three marker transforms (a playhead plus start and end markers) along the width of the
 * playhead's parent, turning a 0–1 fraction into an x offset from the playhead's starting local
 * position. Start captures that width and origin, so placements made before it land at zero. The
 * playhead is shown only while this component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
public class ChartProgressLine : MonoBehaviour
{
    public Transform line;
    public Transform startPointLine;
    public Transform endPointLine;
    public Slider startPoint;
    public Slider endPoint;
    Vector3 orignPoint;
    float width;
    float scale;
    Vector3 currentPosition;
    void OnEnable()
    {
        line.gameObject.SetActive(true);
    }
    void OnDisable()
    {
        line.gameObject.SetActive(false);
    }
    void Start()
    {
        width = (line.parent as RectTransform).rect.width;
        startPoint.onValueChanged.AddListener(OnStartPointChange);
        endPoint.onValueChanged.AddListener(OnEndPointChange);
        orignPoint = line.localPosition;
        currentPosition = orignPoint;
    }
    public void Init()
    {
        startPoint.value = 0;
        endPoint.value = 0;
    }
    public void SetScale(float scale)
    {
        this.scale = scale;
    }
    public void ScrollLine(float progress)
    {
        line.localPosition = new Vector3(progress * width, 0, 0) + orignPoint;
    }
    public void OnStartPointChange(float v)
    {
        startPointLine.localPosition = new Vector3(v * width, 0, 0) + orignPoint;
    }
    public void OnEndPointChange(float v)
    {
        // The end marker counts backward from scale, so with scale 0.8 and v 0.3 it sits at 0.5 ×
        // width.
        v = scale - v;
        endPointLine.localPosition = new Vector3(v * width, 0, 0) + orignPoint;
    }
}
