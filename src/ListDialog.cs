/*
 * Builds a list by taking ImageTextButtonListCell prefabs from PrefabManager's pool, stacking them
 * under this object, and returning them all to the pool in one step.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class ListDialog : MonoBehaviour
{
    /// <summary>
    /// Holds every cell added since the last clearListDialog, so each of them can be released.
    /// </summary>
    private List<GameObject> cellList = new List<GameObject>();

    public void clearListDialog()
    {
        foreach(GameObject obj in this.cellList)
        {
            PrefabManager.Instance.ReleaseGameObject(obj);
        }
        this.cellList.Clear();
    }

    public GameObject addImageTextButtonListCell(float listHeight)
    {
        GameObject objItem = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/ImageTextButtonListCell"), Vector3.zero, Quaternion.identity);
        ImageTextButtonListCell item = objItem.GetComponent<ImageTextButtonListCell>();
        // Clears the pooled cell before use because it may still hold the previous row's text,
        // sprite and listener.
        item.clear();
        objItem.transform.SetParent(this.transform);
        // listHeight is the vertical offset given by the caller. For example, passing 0 and then
        // 120 places two cells at y 0 and y -120 below this object's origin.
        objItem.transform.localPosition = new Vector3(0, -listHeight, 0);
        objItem.transform.localScale = new Vector3(1, 1, 0);
        cellList.Add(objItem);
        return objItem;
    }
}
