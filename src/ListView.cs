/*
 * Base for scrolling lists. Subclasses fill a row in OnRefreshItemView, and SetValue or
 * NotifyDataSetChange rebuild all rows by instantiating itemView under GridWithItem. A row click
 * passes the row, its index and its item to the optional onItemClick. Rows are destroyed when the
 * component is disabled.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class ListView<T> : MonoBehaviour
{
    public GameObject itemView;
    public GameObject GridWithItem;

    protected List<T> itemList;
    protected List<GameObject> itemViewList = new List<GameObject>();

    public delegate void OnItemClick(GameObject view, int position, T item);

    public OnItemClick onItemClick;

    public abstract void OnRefreshItemView(GameObject itemView, T item);

    public void SetValue(List<T> list)
    {
        this.itemList = list;
        NotifyDataSetChange();

        Scrollbar scrollbar = GetComponentInChildren<Scrollbar>(true);
        if (scrollbar != null)
        {
            // Resetting to 1 stops a new list from keeping the previous scroll position.
            scrollbar.value = 1;
        }
    }

    private void OnClick(GameObject view, int position, T item)
    {
        if (onItemClick != null)
        {
            onItemClick(view, position, item);
        }
    }

    public void Clear()
    {
        itemViewList.ForEach(delegate (GameObject go)
        {
            Destroy(go);
        });
        itemViewList.Clear();
    }

    public void NotifyDataSetChange()
    {
        Clear();
        // Needs itemList to be set, normally through SetValue, before this runs.
        for (int i = 0; i < itemList.Count; i++)
        {
            GameObject view = Instantiate(itemView, GridWithItem.transform);
            // Copied so each click handler captures its own index rather than the shared loop
            // variable.
            int index = i;
            T item = itemList[index];
            view.GetComponent<Button>().onClick.RemoveAllListeners();
            view.GetComponent<Button>().onClick.AddListener(delegate
            {
                OnClick(view, index, item);
            });
            OnRefreshItemView(view, item);
            itemViewList.Add(view);
        }
        Canvas.ForceUpdateCanvases();
        // Toggling the LayoutGroup after ForceUpdateCanvases makes it lay out the newly added
        // rows.
        GetComponentInChildren<LayoutGroup>().enabled = false;
        GetComponentInChildren<LayoutGroup>().enabled = true;
    }

    private void OnDisable()
    {
        Clear();
    }
}
