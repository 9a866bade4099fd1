/*
 * A singleton over Unity's Resources. Init only records the bundle names and calls onFinish at
 * once, getSprite loads a sprite by Resources path, and LoadItems keeps a pool of item components
 * in step with a data list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 资源管理：资源包初始化、精灵读取、列表单元的生成与复用
/// </summary>
public class ResourceManager : UnitySingleton<ResourceManager>
{
    readonly List<string> bundleNames = new List<string>();

    /// <summary>
    /// 登记资源包（资源由 Resources 提供），完成后回调
    /// </summary>
    public void Init(string[] names, Action onFinish)
    {
        bundleNames.Clear();
        if (names != null)
            bundleNames.AddRange(names);
        Debug.Log("ResourceManager Init " + bundleNames.Count + " bundles");
        if (onFinish != null)
            onFinish();
    }

    public Sprite getSprite(string path)
    {
        return Resources.Load<Sprite>(path);
    }

    /// <summary>
    /// 让 items 与 datas 一一对应：不够时用 TItem 同名预制体在 parent 下生成，前 datas.Count 个显示；
    /// 多余的隐藏，removeExtra 为 true 时销毁并移出列表
    /// </summary>
    public void LoadItems<TItem, TData>(List<TItem> items, List<TData> datas, Transform parent, bool removeExtra = false) where TItem : Component
    {
        // A null data list counts as zero, so every existing item is hidden, or destroyed when
        // removeExtra is set.
        int count = datas == null ? 0 : datas.Count;
        for (int i = items.Count; i < count; i++)
        {
            // The prefab must sit at the Resources root under the exact class name of TItem. New
            // items are named by list position, so the item added at index 2 of a list of Foo is
            // named Foo2.
            TItem prefab = Resources.Load<TItem>(typeof(TItem).Name);
            TItem item = Instantiate(prefab, parent);
            item.gameObject.name = typeof(TItem).Name + i;
            items.Add(item);
        }
        for (int i = 0; i < count; i++)
            items[i].gameObject.SetActive(true);
        // Walking backwards keeps RemoveAt from shifting items not yet visited. With 5 items and 2
        // data entries, indices 4, 3 and 2 are handled.
        for (int i = items.Count - 1; i >= count; i--)
        {
            if (removeExtra)
            {
                Destroy(items[i].gameObject);
                items.RemoveAt(i);
            }
            else
            {
                items[i].gameObject.SetActive(false);
            }
        }
    }
}
