/*
 * Populates only the lines near the viewport. Layout turns the content's scroll offset into a
 * range of data indexes, sends items outside that range to a free pool, and gives each uncovered
 * index a pooled or new item. LateUpdate reruns Layout whenever the content has moved, and refresh
 * and refreshCurrentItem rerun it on demand. Items are reused for other indexes, so
 * onInitializeItem must reset all of an item's content on each call. Init, setDataCount, DelItem
 * and ClearWarpItem change dataCount and resize the content to match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 循环列表：只为可见的格子（前后各多一行）生成项，滚动时把移出去的项挪到新露出的位置，
/// 并用 onInitializeItem(项, 数据下标) 让调用方填内容。
/// 设了 cellHeight 的是竖排（每行 maxPerLine 个，向下排），否则横排（每列 maxPerLine 个，向右排）。
/// </summary>
public class UIWarpContent : MonoBehaviour
{
    public delegate void OnInitializeItem(GameObject go, int dataIndex);

    public OnInitializeItem onInitializeItem;
    public Action<Vector2> onValueChange;
    public GameObject goItemPrefab;
    public float cellWidth;
    public float cellHeight;
    public int maxPerLine = 1;
    public float paddingLeft;
    public float paddingRight;

    /// <summary>
    /// Items currently showing a data index. freeItems holds the deactivated ones that wait for
    /// reuse.
    /// </summary>
    private readonly List<UIWarpContentItem> items = new List<UIWarpContentItem>();
    private readonly List<UIWarpContentItem> freeItems = new List<UIWarpContentItem>();
    private int dataCount;
    /// <summary>
    /// Used only to give each newly created item a distinct name.
    /// </summary>
    private int madeCount;
    private Vector2 lastContentPos;

    public List<UIWarpContentItem> GetListItem
    {
        get { return items; }
    }

    public RectTransform content
    {
        get
        {
            ScrollRect scrollRect = GetComponent<ScrollRect>();
            if (scrollRect != null && scrollRect.content != null)
                return scrollRect.content;
            return (RectTransform)transform;
        }
    }

    /// <summary>
    /// cellWidth has no say in the direction; only a positive cellHeight makes the list vertical.
    /// </summary>
    private bool Vertical
    {
        get { return cellHeight > 0; }
    }

    private int PerLine
    {
        get { return Mathf.Max(1, maxPerLine); }
    }

    private Vector2 CellSize
    {
        get
        {
            // An axis with a cell size of zero or less takes the prefab's sizeDelta, so
            // goItemPrefab must have a RectTransform.
            Vector2 size = ((RectTransform)goItemPrefab.transform).sizeDelta;
            return new Vector2(cellWidth > 0 ? cellWidth : size.x, cellHeight > 0 ? cellHeight : size.y);
        }
    }

    public void Init(int count)
    {
        // 放在场景里的模板不显示
        if (goItemPrefab.transform.parent != null)
            goItemPrefab.SetActive(false);
        // All current items go to the pool first, so Layout(true) gives every visible index an
        // item and a call to onInitializeItem.
        foreach (UIWarpContentItem item in items)
            Free(item);
        items.Clear();
        dataCount = count;
        UpdateContentSize();
        // Recording the position keeps the next LateUpdate from running Layout again for the same
        // offset.
        lastContentPos = content.anchoredPosition;
        Layout(true);
    }

    /// <summary>
    /// Only resizes the content. Items change on the next scroll or refresh call, so call refresh
    /// after this when the view must update at once.
    /// </summary>
    public void setDataCount(int count)
    {
        dataCount = count;
        UpdateContentSize();
    }

    // 按当前滚动位置重新摆放，只给换了下标的项填内容
    public void refresh()
    {
        Layout(false);
    }

    // 按当前滚动位置重新摆放，并给所有可见项重新填内容
    public void refreshCurrentItem()
    {
        Layout(true);
    }

    // 删掉一条数据，后面的数据前移
    public void DelItem(int dataIndex)
    {
        // Items keep their index, so the caller must have removed the data already. Layout(true)
        // then refills every visible item and frees the one at the old last index.
        if (dataIndex < 0 || dataIndex >= dataCount)
            return;
        dataCount--;
        UpdateContentSize();
        Layout(true);
    }

    /// <summary>
    /// Destroys both visible and pooled items, where Init only pools them; the next Layout
    /// instantiates fresh ones.
    /// </summary>
    public void ClearWarpItem()
    {
        foreach (UIWarpContentItem item in items)
            Destroy(item.gameObject);
        foreach (UIWarpContentItem item in freeItems)
            Destroy(item.gameObject);
        items.Clear();
        freeItems.Clear();
        dataCount = 0;
        UpdateContentSize();
    }

    // 第 index 条数据所在格子的中心（content 内的坐标，原点在左上角）
    public Vector3 getLocalPositionByIndex(int index)
    {
        Vector2 cell = CellSize;
        int line = index / PerLine;
        int pos = index % PerLine;
        if (Vertical)
            return new Vector3(paddingLeft + (pos + 0.5f) * cell.x, -(line + 0.5f) * cell.y, 0);
        return new Vector3(paddingLeft + (line + 0.5f) * cell.x, -(pos + 0.5f) * cell.y, 0);
    }

    private void LateUpdate()
    {
        if (goItemPrefab == null)
            return;
        Vector2 pos = content.anchoredPosition;
        // An unchanged position skips both Layout and onValueChange.
        if (pos == lastContentPos)
            return;
        lastContentPos = pos;
        Layout(false);
        if (onValueChange != null)
            onValueChange(NormalizedPosition());
    }

    private int LineCount()
    {
        // Rounds up: 7 items at 3 per line make 3 lines, and 0 items make 0.
        return (dataCount + PerLine - 1) / PerLine;
    }

    private void UpdateContentSize()
    {
        RectTransform rect = content;
        Vector2 cell = CellSize;
        // A vertical list sets only the height, with no padding; a horizontal one sets only the
        // width, padding included. The other axis is left as it is.
        if (Vertical)
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, LineCount() * cell.y);
        else
            rect.sizeDelta = new Vector2(paddingLeft + LineCount() * cell.x + paddingRight, rect.sizeDelta.y);
    }

    // 横向 0..1 从左到右，纵向 1..0 从上到下
    private Vector2 NormalizedPosition()
    {
        RectTransform rect = content;
        Vector2 view = ((RectTransform)transform).rect.size;
        // hidden is how far the content exceeds the viewport. When it does not, x gives 0 and y
        // gives 1, the start. Example: content 1000 high, viewport 400, pos.y 300 gives 1 -
        // 300/600 = 0.5.
        Vector2 hidden = new Vector2(rect.rect.width - view.x, rect.rect.height - view.y);
        Vector2 pos = rect.anchoredPosition;
        return new Vector2(hidden.x > 0 ? -pos.x / hidden.x : 0, hidden.y > 0 ? 1 - pos.y / hidden.y : 1);
    }

    private void Layout(bool initAll)
    {
        Vector2 cell = CellSize;
        Vector2 view = ((RectTransform)transform).rect.size;
        Vector2 pos = content.anchoredPosition;
        // offset is the distance scrolled past the first line: positive y when vertical, and
        // negative x less the left padding when horizontal.
        float offset = Vertical ? pos.y : -pos.x - paddingLeft;
        float length = Vertical ? view.y : view.x;
        float step = Vertical ? cell.y : cell.x;
        int firstLine = Mathf.Max(0, Mathf.FloorToInt(offset / step) - 1);
        int lastLine = Mathf.Min(LineCount() - 1, Mathf.CeilToInt((offset + length) / step));
        int first = firstLine * PerLine;
        // With no data, last is -1, so every item is freed and none is taken.
        int last = Mathf.Min(dataCount - 1, (lastLine + 1) * PerLine - 1);

        // Walks backwards so that RemoveAt does not skip the next item.
        for (int i = items.Count - 1; i >= 0; i--)
        {
            if (items[i].Index < first || items[i].Index > last)
            {
                Free(items[i]);
                items.RemoveAt(i);
            }
        }
        for (int index = first; index <= last; index++)
        {
            UIWarpContentItem item = items.Find(x => x.Index == index);
            bool isNew = item == null;
            if (isNew)
            {
                item = Take();
                item.SetIndex(index);
                items.Add(item);
            }
            // Items that kept their index keep their position and content unless initAll is set,
            // so refresh alone does not show changed data for them.
            if (isNew || initAll)
            {
                item.transform.localPosition = getLocalPositionByIndex(index);
                if (onInitializeItem != null)
                    onInitializeItem(item.gameObject, index);
            }
        }
    }

    private UIWarpContentItem Take()
    {
        UIWarpContentItem item;
        if (freeItems.Count > 0)
        {
            // Reuses the most recently freed item first.
            item = freeItems[freeItems.Count - 1];
            freeItems.RemoveAt(freeItems.Count - 1);
        }
        else
        {
            GameObject go = Instantiate(goItemPrefab, content);
            go.name = goItemPrefab.name + madeCount++;
            item = go.GetComponent<UIWarpContentItem>();
            // A prefab without UIWarpContentItem gets the component added.
            if (item == null)
                item = go.AddComponent<UIWarpContentItem>();
        }
        item.gameObject.SetActive(true);
        return item;
    }

    private void Free(UIWarpContentItem item)
    {
        // Freed items stay under content and are only deactivated.
        item.gameObject.SetActive(false);
        freeItems.Add(item);
    }
}
