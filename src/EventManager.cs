/*
 * Routes named events to callbacks kept in per-name lists, and also raises four plain C# events
 * for login, logout, instrument change and message count. Send passes the same param array to each
 * callback under a name; names with no list are ignored. The constructor links the OnGetMessage
 * name to OnGetMessageCountEvent, so that event fires whenever Send is called with that name.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 事件中心：按事件名登记 / 注销监听，Send 时把参数交给该名字下的所有监听；另有登录、乐器切换、消息数的 C# 事件
/// </summary>
public class EventManager : Singleton<EventManager>
{
    public delegate void EventCallback(object[] param);

    private readonly Dictionary<string, List<EventCallback>> listeners = new Dictionary<string, List<EventCallback>>();

    public event EventHandler LoginEvent;
    public event EventHandler LogoutEvent;
    public event EventHandler InstrumentChangedEvent;
    public event EventHandler OnGetMessageCountEvent;

    public EventManager()
    {
        // 原生层报来新的消息数（NativeBridgeHelper 发 OnGetMessage）时，通知显示角标的界面
        Register(AIEventType.OnGetMessage.ToString(), param =>
        {
            if (OnGetMessageCountEvent != null)
                OnGetMessageCountEvent(this, EventArgs.Empty);
        });
    }

    public void Register(string eventName, EventCallback callback)
    {
        List<EventCallback> list;
        if (!listeners.TryGetValue(eventName, out list))
        {
            list = new List<EventCallback>();
            listeners[eventName] = list;
        }
        // Duplicates are allowed: registering the same callback twice makes it run twice per Send,
        // and UnRegister removes one occurrence per call.
        list.Add(callback);
    }

    public void UnRegister(string eventName, EventCallback callback)
    {
        List<EventCallback> list;
        if (listeners.TryGetValue(eventName, out list))
            list.Remove(callback);
    }

    // 去掉该事件名下的全部监听
    public void UnRegister(string eventName)
    {
        // This also drops the constructor's OnGetMessage link if called with that name.
        listeners.Remove(eventName);
    }

    public void Send(string eventName, params object[] param)
    {
        List<EventCallback> list;
        if (!listeners.TryGetValue(eventName, out list))
            return;
        // Iterating a snapshot lets callbacks register or unregister during dispatch without
        // breaking the loop; changes take effect on the next Send.
        foreach (EventCallback callback in list.ToArray())
            callback(param);
    }

    public void LoginSuccess()
    {
        if (LoginEvent != null)
            LoginEvent(this, EventArgs.Empty);
    }

    public void LogoutSuccess()
    {
        if (LogoutEvent != null)
            LogoutEvent(this, EventArgs.Empty);
    }

    public void DispatchInstrumentChangedEvent()
    {
        if (InstrumentChangedEvent != null)
            InstrumentChangedEvent(this, EventArgs.Empty);
    }
}
