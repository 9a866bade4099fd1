/*
 * Shows a popup for one timeline event mark, placed at the mark's x position under the given
 * parent. The remove button hides the popup and passes the event's absoluteTime and the mark x to
 * the callback set beforehand through setEventDetailRemoveCallback.
 */
using BITModel;
using UnityEngine;
using UnityEngine.UI;

// 时间轴事件标记的详情浮窗：显示序号、资源名和时间，可删除该事件
public class EventDetail : MonoBehaviour
{
    private BITEventNodeInfo nodeInfo;
    private float markPosX;
    private System.Action<int, float> removeCallback;
    private bool listening = false;

    public void setEventDetailRemoveCallback(System.Action<int, float> callback)
    {
        removeCallback = callback;
    }

    public void setupDetailUI(GameObject parent, BITEventNodeInfo info, float posX)
    {
        nodeInfo = info;
        markPosX = posX;
        gameObject.setParent(parent);
        gameObject.setPositionX(posX);
        gameObject.setVisible(true);

        gameObject.getChildByName("NameText").setText(info.serialNum + ". " + info.resName);
        gameObject.getChildByName("TimeText").setText(TimeUtil.TimeUtil.millisSecToStr(info.absoluteTime, 1));
        // setupDetailUI can run again on the same popup, and without this flag each call would add
        // another listener, so one click would fire the callback several times.
        if (!listening)
        {
            gameObject.getChildByName("RemoveButton").GetComponent<Button>().onClick.AddListener(onRemoveClick);
            listening = true;
        }
    }

    private void onRemoveClick()
    {
        gameObject.setVisible(false);
        // If setup never ran, nodeInfo is null and a click only hides the popup.
        if (removeCallback != null && nodeInfo != null)
        {
            removeCallback(nodeInfo.absoluteTime, markPosX);
        }
    }
}
