/*
 * Holds the data index by which UIWarpContent matches and reuses this item.
 */
using UnityEngine;

/// <summary>
/// 循环列表里的一项，记着它当前显示的数据下标
/// </summary>
public class UIWarpContentItem : MonoBehaviour
{
    public int Index { get; set; }

    public void SetIndex(int index)
    {
        Index = index;
    }
}
