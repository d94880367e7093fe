/*
 * Shows the value of one angle series at the slider's position as a Text label. Init caches the
 * data, scale and start position and hooks the slider. Each slider change picks a sample and
 * writes it, and a label on the line is also moved up by the angle from where it started.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ChartLabel : MonoBehaviour
{
    private float[] angleDatas;
    private Text labelText;
    private Slider progressBar;
    private float height;
    private float scale;
    private int dataLength;
    private bool isOnLine;
    private Vector3 originPoint;

    public void Init(float[] data, int dataLength, int maxAngle, Slider progressBar, Material material, bool isOnLine)
    {
        labelText = GetComponent<Text>();
        height = (labelText.transform.parent as RectTransform).rect.height;
        // Leaves 20 degrees of headroom: a height of 300 with maxAngle 130 gives 2 units per
        // degree.
        scale = height / (maxAngle + 20);
        this.dataLength = dataLength;
        angleDatas = data;
        this.progressBar = progressBar;
        // Each Init adds the listener once, as a repeated Show of a label inits it again; it is
        // removed in OnDisable.
        progressBar.onValueChanged.RemoveListener(OnProgressValueChange);
        progressBar.onValueChanged.AddListener(OnProgressValueChange);
        labelText.material = material;
        this.isOnLine = isOnLine;
        originPoint = labelText.transform.localPosition;
    }
    
    private void OnProgressValueChange(float progress)
    {
        // Maps progress onto the data length, then clamps to the last sample: progress 0.5 with
        // dataLength 101 picks sample 50.
        int index = Mathf.Min((int)(progress * (dataLength - 1)), angleDatas.Length - 1);
        if (angleDatas.Length != 0)
        {
            labelText.text = angleDatas[index].ToString();
            if (isOnLine)
            {
                labelText.transform.localPosition = new Vector3(0, angleDatas[index] * scale, 0) + originPoint;
            }
        }
        else
        {
            labelText.text = "";
        }
    }

    public void Show()
    {
        labelText.enabled = true;
        OnProgressValueChange(progressBar.value);
    }
    public void Hide()
    {
        labelText.enabled = false;
        if(isOnLine)
        {
            // Labels on the line are made per show by ChartLabelController, so hiding one destroys
            // it; fixed labels are only disabled.
            Destroy(gameObject);
        }
    }

    public void SetColor(Material color)
    {
        GetComponent<Text>().material = color;
    }
    private void OnDisable()
    {
        if(progressBar != null)
        {
            progressBar.onValueChanged.RemoveListener(OnProgressValueChange);
        }
    }
}
