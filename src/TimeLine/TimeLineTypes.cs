namespace TimeLine
{
    // 时间轴模式（TimeLineSlider.setMode 的参数）：0 点击标记看详情，1 添加事件时首次点击，2 已锁定
    public enum ResourceShowMode
    {
        ClickEventMode = 0,
        FirstClickMode = 1,
        LockMode = 2,
    }

    public delegate void onGroupEventRemove(int timeTag);
}
