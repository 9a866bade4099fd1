/*
 * Time helpers that read the current clock in UTC.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
namespace GUtil
{
    class GuiUtil
    {
        [DllImport("native-lib")]
        static extern UInt64 getTimeStamp();

        public static UInt64 currentMillisecond()
        {
            UInt64 timestamp = 0;
            // Subtracts the .NET tick count of the Unix epoch and divides the 100-nanosecond ticks
            // by 10000, giving milliseconds since 1970 UTC.
            timestamp = (UInt64)(DateTime.Now.ToUniversalTime().Ticks - 621355968000000000) / 10000;
            return timestamp;
        }

        public static Int64 Ticks()
        {
            Int64 ticks = DateTime.Now.ToUniversalTime().Ticks;
            return ticks;
        }
    }
}
