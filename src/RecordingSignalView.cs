/*
 * A blinking recording label, built from a Resources prefab through Builer, shown with Show and
 * destroyed with Dismiss.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RecordingSignalView : MonoBehaviour {
    public TMP_Text text;
    public Image image;

    private float elapsedTime = 0f;

    void Start() {
        text.text = R.r_string.recording;
    }

    void Update() {
        elapsedTime += Time.deltaTime;
        Color alpha = text.color;
        // Alpha follows |sin t|, so it pulses every π seconds: opaque at about 1.57 s and
        // invisible at about 3.14 s. The image takes the text's whole colour, not just its alpha.
        alpha.a = Mathf.Abs(Mathf.Sin(elapsedTime));
        text.color = alpha;
        image.color = alpha;
    }

    public void Show() {
        gameObject.SetActive(true);
    }

    public void Dismiss() {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    void DefaultClickEvent() {
        Dismiss();
    }

    public class Builer {
        private RecordingSignalView rsv;

        public Builer() {
            GameObject go = this.CreateObj();
            rsv = go.GetComponent<RecordingSignalView>();
        }

        GameObject CreateObj() {
            return (GameObject)Instantiate(Resources.Load("Prefab/RecordingSignalViewCanvas"));
        }

        public RecordingSignalView Create() {
            return rsv;
        }

        public RecordingSignalView Show() {
            rsv.Show();
            return rsv;
        }
    }
}
