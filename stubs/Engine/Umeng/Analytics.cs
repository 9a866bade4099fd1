// Stand-in for the Umeng analytics SDK (Analytics, GA): records every call in memory and logs it; sends nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Umeng
{
    public class Analytics
    {
        // every call made, as "Method arg1 arg2 ...", in order
        public static readonly List<string> Calls = new List<string>();

        internal static void Record(string call)
        {
            lock (Calls) Calls.Add(call);
            Debug.Log("Umeng " + call);
        }

        public static void StartWithAppKeyAndChannelId(string appKey, string channelId) { Record("StartWithAppKeyAndChannelId " + appKey + " " + channelId); }
        public static void SetLogEncryptEnabled(bool value) { Record("SetLogEncryptEnabled " + value); }
        public static void Event(string eventId) { Record("Event " + eventId); }
        public static void Event(string eventId, string label) { Record("Event " + eventId + " " + label); }
        public static void PageBegin(string pageName) { Record("PageBegin " + pageName); }
        public static void PageEnd(string pageName) { Record("PageEnd " + pageName); }
    }

    public class GA : Analytics
    {
        public enum PaySource { Alipay, WechatwealthPayment }

        public static void Pay(double cash, PaySource source, string item, int amount, double price)
        {
            Record("Pay " + cash + " " + source + " " + item + " " + amount + " " + price);
        }

        public static void ProfileSignIn(string userId) { Record("ProfileSignIn " + userId); }
        public static void ProfileSignOff() { Record("ProfileSignOff"); }
    }
}
