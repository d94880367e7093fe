/*
 * Switches two ShowcaseUI views between avatar and video playback together, and forwards a
 * play-button click to the view passed in.
 */
using UnityEngine;
using UnityEngine.UI;

using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using KinmasMaster.Models;

public class ShowcaseContentUI : MonoBehaviour {

    public ShowcaseUI showcase1;
    public ShowcaseUI showcase2;

    public void OnClickVideoPlayButton (ShowcaseUI showcase) {
        showcase.OnClickPlayButton ();
    }

    public void OnClickShowcaseOption (int mode) {
        // Mode 0 selects Avatar and 1 selects Video; any other value is ignored.
        switch (mode) {
            case 0:
                ChangeMode (ShowcaseUI.Mode.Avatar);
                break;
            case 1:
                ChangeMode (ShowcaseUI.Mode.Video);
                break;
        }
    }

    private void ChangeMode (ShowcaseUI.Mode mode) {
        showcase1.ChangeMode (mode);
        showcase2.ChangeMode (mode);
    }
}
