/*
 * Opens UI panels by name from prefabs, keeping at most one live instance per name in a map, plus
 * a creation-order list that PopPanel closes from the end. Toasts and two-button dialogs are
 * passed on to Tipsmanager. Showing a name that is already open only brings it to the front; the
 * new parent is ignored and its stack position stays the same. Close removes the entry from both
 * collections before destroying the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// 小提示的种类（ShowToast 的 int 即此值）
public enum Toast_Type
{
    Normal = 1,         // 文字提示，2 秒后消失
    Wait = 2,           // 等待提示，HideToast 关掉
    MiddlePlace = 3,    // 屏幕中间的文字提示
}

// ShowDialogPanel 回调里的按钮序号
public enum DialogType
{
    Sure = 0,           // 第一个按钮
}

/// <summary>
/// 面板管理：按名字从 Resources/Prefabs 生成面板（放在给定的父物体下，没有就放在 Canvas 下），
/// 同名面板只开一个；打开的面板记在栈里，PopPanel 关掉最后打开的那个（提示框 TipsPanle 不入栈）
/// </summary>
public class PanelManager : Singleton<PanelManager>
{
    private readonly Dictionary<string, GameObject> openPanels = new Dictionary<string, GameObject>();
    private readonly List<GameObject> panelStack = new List<GameObject>();

    public void OpenPanle(UIName name, GameObject parent = null)
    {
        Show(name.ToString(), parent != null ? parent.transform : null);
    }

    public void Close(UIName name)
    {
        Close(name.ToString());
    }

    public GameObject GetGameObject(UIName name)
    {
        GameObject panel;
        if (openPanels.TryGetValue(name.ToString(), out panel) && panel != null)
            return panel;
        return null;
    }

    // param 是面板的初始化数据（如 Lua 面板的 LuaTable），交给面板的 Init(param)；没有 Init 的面板自己读取所需数据
    public void ShowPanel(string name, Transform parent, object param = null, Action<GameObject> onShow = null)
    {
        GameObject panel = Show(name, parent);
        // Init is sent with DontRequireReceiver, so panels without Init are fine; it is sent again
        // whenever an open panel is shown again.
        if (param != null)
            panel.SendMessage("Init", param, SendMessageOptions.DontRequireReceiver);
        if (onShow != null)
            onShow(panel);
    }

    public void PopPanel()
    {
        // Destroyed panels compare equal to null in Unity, so they are pruned before the top is
        // picked. Closing goes by the map key, and if no key holds the top object, nothing is
        // closed.
        panelStack.RemoveAll(p => p == null);
        if (panelStack.Count == 0)
            return;
        GameObject top = panelStack[panelStack.Count - 1];
        foreach (KeyValuePair<string, GameObject> pair in openPanels)
        {
            if (pair.Value == top)
            {
                Close(pair.Key);
                return;
            }
        }
    }

    public void ShowToast(int type, string text, GameObject parent)
    {
        ShowToast((Toast_Type)type, text, parent);
    }

    public void ShowToast(Toast_Type type, string text, GameObject parent)
    {
        // Only Wait picks the waiting tip; Normal, MiddlePlace and any other int cast in all map
        // to TipType.none.
        Singleton<Tipsmanager>.Instance.ShowTips(type == Toast_Type.Wait ? TipType.wait : TipType.none, parent, text);
    }

    public void HideToast()
    {
        Singleton<Tipsmanager>.Instance.HideTips();
    }

    // 两个按钮的对话框：点第一个按钮回调 0（DialogType.Sure），点第二个回调 1
    public void ShowDialogPanel(Action<int> callback, string title, string message, string firstButton, string secondButton, GameObject parent = null)
    {
        Singleton<Tipsmanager>.Instance.ShowMessageBox(parent, title, message, firstButton, secondButton,
            delegate { callback(1); },
            delegate { callback((int)DialogType.Sure); });
    }

    public void overrideSprite(Image image, string spriteName)
    {
        image.sprite = Resources.Load<Sprite>(spriteName);
    }

    private GameObject Show(string name, Transform parent)
    {
        GameObject panel;
        // A destroyed panel fails this check and is rebuilt under the same name, overwriting its
        // stale map entry; PopPanel prunes its dead stack entry.
        if (openPanels.TryGetValue(name, out panel) && panel != null)
        {
            panel.transform.SetAsLastSibling();
            return panel;
        }
        if (parent == null)
        {
            // With no parent given, any active Canvas is used, then an object named Canvas; if
            // neither exists, the transform access throws.
            Canvas canvas = UnityEngine.Object.FindObjectOfType<Canvas>();
            parent = canvas != null ? canvas.transform : GameObject.Find("Canvas").transform;
        }
        // The prefab must exist at Resources/Prefabs/<name>. The instance is renamed to drop
        // Unity's (Clone) suffix, so the object name matches its map key.
        panel = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/" + name), parent);
        panel.name = name;
        openPanels[name] = panel;
        // The tips panel is tracked for reuse but kept off the stack, so PopPanel never closes it.
        if (name != UIName.TipsPanle.ToString())
            panelStack.Add(panel);
        return panel;
    }

    private void Close(string name)
    {
        GameObject panel;
        if (!openPanels.TryGetValue(name, out panel))
            return;
        openPanels.Remove(name);
        panelStack.Remove(panel);
        if (panel != null)
            UnityEngine.Object.Destroy(panel);
    }
}
