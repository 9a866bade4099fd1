/*
 * Holds the resource being narrated and toggles its own GameObject. Show sets the resource and
 * activates the object, Hidden only deactivates it and keeps the resource, and setRes replaces the
 * resource without showing anything.
 */
using UnityEngine;
using BIT;

/// <summary>
/// 录制课程时的“停止解说”按钮：记住正在解说的资源，解说开始时显示，停止后隐藏
/// </summary>
public class VOff : MonoBehaviour
{
    private BITResource bitResource;

    public void setRes(BITResource res)
    {
        bitResource = res;
    }

    public BITResource GetBITResource()
    {
        return bitResource;
    }

    public void Show(BITResource res)
    {
        bitResource = res;
        gameObject.SetActive(true);
    }

    public void Hidden()
    {
        gameObject.SetActive(false);
    }
}
