/*
 * Opens angle viewers on demand. The add button toggles a group list, and picking a group
 * instantiates a new AngleViewer under the content transform, initialises it with that group and
 * hides the list again.
 */
using UnityEngine;
using MoxiEnum;
using System.Linq;

public class AngleViewerPanel : MonoBehaviour
{
    public GameObject angleViewerPrefab;
    public Transform angleViewContent;
    public SelectAngleGroupListView selectAngleGroupListView;
    
    void Start()
    {
        // Loads the angle configuration before the add handler reads group names from it.
        AngleConfigurationUtil.Init();
    }


    public void OnAddAngleViewerButtonClick()
    {
        if (selectAngleGroupListView.gameObject.activeSelf)
        {
            selectAngleGroupListView.gameObject.SetActive(false);
            return;
        }

        selectAngleGroupListView.gameObject.SetActive(true);
        selectAngleGroupListView.SetValue(AngleConfigurationUtil.GetAngleGroupNames().ToList());
        // The handler is assigned rather than added, so each open replaces it instead of stacking
        // another.
        selectAngleGroupListView.onItemClick = (GameObject _, int p, string item) =>
        {
            AngleViewer av = Instantiate(angleViewerPrefab, angleViewContent).GetComponent<AngleViewer>();
            av.Init(item);
            selectAngleGroupListView.gameObject.SetActive(false);
        };
    }
}
