/*
 * Lets the user switch the Avatar's demo mode. Start shows General and applies it, and the select
 * button opens a list of three modes. Picking one shows it in the main list, maps the label to an
 * AvatarIkController.DemoMode value and closes the list.
 */
using UnityEngine;
using UnityEngine.UI;
using MoxiEnum;

public class DemoModeSelector : MonoBehaviour
{
    public Text title;
    public GameObject contentPanel;
    public StringListView contentListView;

    public GameObject selectContentPanel;
    public StringListView lvSelect;

    string angleGroupName;

    bool initialization;
    bool selectMode;

    Avatar avatar;
    public void Start()
    {
        contentPanel.SetActive(true);
        selectContentPanel.SetActive(false);

        contentListView.SetValue(new string[]{ "General"});
        avatar = GameObject.Find("Avatar").GetComponent<Avatar>();
        avatar.ChangeDemoMode(AvatarIkController.DemoMode.General);
    }

    public void OnClickSelectButton()
    {
        selectMode = !selectMode;

        if (selectMode)
        {
            lvSelect.SetValue(new string[] { "General", "Baseball (R)", "Baseball (L)" });
            // Reassigned on each open, so only one handler is set. It flips selectMode back itself
            // so the next button press opens the list again.
            lvSelect.onItemClick = (view , position, item) =>
            {
                contentListView.SetValue(new string[] { item });
                selectMode = !selectMode;
                // Matches the labels offered above. A label not handled here changes the text but
                // not the mode.
                switch(item)
                {
                    case "General":
                        avatar.ChangeDemoMode(AvatarIkController.DemoMode.General);
                        break;
                    case "Baseball (R)":
                        avatar.ChangeDemoMode(AvatarIkController.DemoMode.Baseball_R);
                        break;
                    case "Baseball (L)":
                        avatar.ChangeDemoMode(AvatarIkController.DemoMode.Baseball_L);
                        break;
                }
                selectContentPanel.SetActive(selectMode);
            };
        }

        selectContentPanel.SetActive(selectMode);
    }


    public void OnClickCloseButton()
    {
        Destroy(this.gameObject);
    }
}
