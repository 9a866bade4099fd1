/*
 * Declares the full contract for a resource object on the lesson timeline, on top of the base
 * show, hide and pause set. It reports whether the object is showing and exposes its resource and
 * GameObject. It registers close and operate callbacks and replays timeline events at a given
 * time. The delegates hand the resource object back to whoever registered them.
 */
using UnityEngine;

namespace BIT
{
    // 时间轴上的资源对象：显示、隐藏，并按事件回放
    public interface IBITResourceObject : IBITResourceObjectBase
    {
        bool isShowing();
        BITResource GetBITResource();
        GameObject GetGameObject();
        void registerRemoveCallback(GameObject closeObj, onResRemoveCallBack callback);
        void registerOpreateCallback(GameObject operateObj, ItemOperate itemOperate, onResRemoveCallBack callback, onRecognizeClickCallback callback1 = null);
        /// <summary>
        /// bitSpeed defaults to 1, so callers such as BITPlayer.dispatch can pass only the event,
        /// the current time and the play flag.
        /// </summary>
        void BITPlay(BITEvent bitEvent, int curTime, bool isPlay, float bitSpeed = 1f);
        void Move(BITEvent bitEvent, int curTime, bool isPlay);
        void PlaybackData(BITEvent bitEvent, int curTime, bool isPlay);
        void DoEvent(BITEvent bitEvent, int curTime);
    }

    public delegate void onResRemoveCallBack(IBITResourceObject resObject);

    public delegate void onRecognizeClickCallback(IBITResourceObject resObject, ResourceType resType, int currentIndex);

    public delegate void onPlayCallBack(IBITResourceObject resObject, float speed, int mode, float xPercent, int countdown);

    // 分支时间轴返回：是否需要通过、是否已通过、是否由时间轴点击返回
    public delegate void OnBranchBackCallBack(bool needPass, bool passed, bool timelineClick);
}
