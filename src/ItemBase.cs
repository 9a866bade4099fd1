/*
 * Base class for list items; Close only deactivates the item's GameObject and never destroys it.
 */
using UnityEngine;

/// <summary>
/// 列表项的基类
/// </summary>
public class ItemBase : MonoBehaviour
{
    public GameObject thisGo
    {
        get { return gameObject; }
    }

    public void Close()
    {
        thisGo.SetActive(false);
    }
}
