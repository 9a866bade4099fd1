/*
 * Forwards EventSystem pointer callbacks on one object to public delegate fields, each receiving
 * the object and the event data; a delegate that is unset is skipped. Get returns the listener
 * already on the object or adds one, so repeated calls share the same delegate fields.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 挂在物体上的指针事件监听：点击、按下、抬起、拖动都转给对应委托（委托带上物体和事件数据）
/// </summary>
public class EventTriggerListener : EventTrigger
{
    public delegate void VoidDelegate(GameObject go, PointerEventData eventData);

    public VoidDelegate onClick;
    public VoidDelegate onScrollClick;   // 列表上的点击（点中的是哪一项由调用方按位置算）
    public VoidDelegate onPointerDown;
    public VoidDelegate onPointerUp;
    public VoidDelegate onBeginDrag;
    public VoidDelegate onDrag;
    public VoidDelegate onEndDrag;

    /// <summary>
    /// Because the component is reused, assigning a delegate with = replaces the handler set by an
    /// earlier caller, while += adds to it.
    /// </summary>
    public static EventTriggerListener Get(GameObject go)
    {
        EventTriggerListener listener = go.GetComponent<EventTriggerListener>();
        if (listener == null)
            listener = go.AddComponent<EventTriggerListener>();
        return listener;
    }

    /// <summary>
    /// One click runs both click delegates, onClick first, then onScrollClick.
    /// </summary>
    public override void OnPointerClick(PointerEventData eventData)
    {
        if (onClick != null)
            onClick(gameObject, eventData);
        if (onScrollClick != null)
            onScrollClick(gameObject, eventData);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (onPointerDown != null)
            onPointerDown(gameObject, eventData);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        if (onPointerUp != null)
            onPointerUp(gameObject, eventData);
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        if (onBeginDrag != null)
            onBeginDrag(gameObject, eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (onDrag != null)
            onDrag(gameObject, eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (onEndDrag != null)
            onEndDrag(gameObject, eventData);
    }
}
