/*
 * Debug panel whose buttons set or clear the global BestHTTP proxy, open a chat by user id, open a
 * test route, close the panel, and turn on Unity logging.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


public class ProxyPanel : MonoBehaviour
{
    public InputField addressInput;
    public InputField portInput;
    public InputField uidInput;

    public void OnOkClick()
    {
        string address = addressInput.text;
        string port = portInput.text;
        // An empty or malformed address or port makes the Uri constructor throw, so no proxy is
        // set. The proxy is assigned on HTTPManager, so it is global and applies to later
        // requests.
        string host = String.Format("http://{0}:{1}", address, port);

        var uri = new Uri(host);
        var proxy = new BestHTTP.HTTPProxy(uri);
        BestHTTP.HTTPManager.Proxy = proxy;
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, "开启代理 " + host);
    }
    public void CancelProxyClick()
    {
        BestHTTP.HTTPManager.Proxy = null;
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, "关闭代理");
    }

    public void OnChatClick()
    {
        string uid = uidInput.text;
        
        if(!System.String.IsNullOrEmpty(uid))
        {
            NativeBridgeHelper.OpenChatWithUID(uid);
        }
    }
    public void OnCloseClick()
    {
        PanelManager.Instance.Close(UIName.ProxyPanel);
    }

    public void OnBLEClick()
    {
        UnityURLRouter.CurrentRouter().Open("unity://bleTest");
    }

    public void OnLogEnableClick()
    {
        Debug.logger.logEnabled = true;
    }
}
