/*
 * Holds one recorded event as four plain strings, including the time offset, so no parsing or
 * validation happens here.
 */
namespace PlayBack
{
    /// <summary>
    /// 录下的一次界面操作（目标、动作、值、距开始的毫秒数），回放时按顺序重演
    /// </summary>
    public class PlayBackEvent
    {
        public string targetName;
        public string action;
        public string dataValue;
        public string absTimeOff;
    }
}
