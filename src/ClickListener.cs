/*
 * Turns a pointer click on its GameObject into two optional callbacks: first onClick with the
 * object, then the parameterless onClickAction.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 点击监听：点中物体时调用 onClick(物体) 和不带参数的 onClickAction
/// </summary>
public class ClickListener : MonoBehaviour, IPointerClickHandler
{
    public Action<GameObject> onClick;
    public Action onClickAction;

    /// <summary>
    /// Returns the component already on the object if there is one, so repeated calls share a
    /// single listener.
    /// </summary>
    public static ClickListener Get(GameObject go)
    {
        ClickListener listener = go.GetComponent<ClickListener>();
        if (listener == null)
            listener = go.AddComponent<ClickListener>();
        return listener;
    }

    /// <summary>
    /// Called by the UI event system, so clicks arrive only when the scene has an EventSystem and
    /// the object can be hit by a raycaster.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (onClick != null)
            onClick(gameObject);
        if (onClickAction != null)
            onClickAction();
    }
}
