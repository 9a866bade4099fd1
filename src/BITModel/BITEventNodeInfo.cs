/*
 * Plain data holders for timeline markers: one for a single event with its time, types and
 * resource name, and one for a named group with its tag and each event's absolute time.
 */
using BIT;

namespace BITModel
{
    // 时间轴上一个事件标记的信息
    public class BITEventNodeInfo
    {
        public int serialNum;
        public int absoluteTime;
        public BITEventType eventType;
        public BITEventType eventSubType;
        public string resName;
    }

    // 时间轴上一组事件的标记信息
    public class BITEventGroupNodeInfo
    {
        public int timeTag;
        public string groupName;
        public int[] allEventAbsTime;
    }
}
