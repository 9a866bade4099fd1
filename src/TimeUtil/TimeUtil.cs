/*
 * Converts between millisecond or second counts and zero-padded clock strings, and reads the
 * current Unix time in milliseconds. millisSecToStr and secToMmSs split a count into hours,
 * minutes and seconds, pad each part through unitFormat or unitFormatMs, and cap output at
 * 99:59:59, while timerStrToMilliSecond parses the reverse direction.
 */
using System;
namespace TimeUtil
{
	class TimeUtil
	{
		public TimeUtil() 
		{
		}

		public static UInt64 currentMillisecond() {
			UInt64 ret = 0;
			// Subtracts the tick count of the Unix epoch, then divides by 10000 ticks per
			// millisecond.
			ret = (UInt64)((DateTime.Now.ToUniversalTime().Ticks-621355968000000000)/10000);
			return ret;
		}

		
		//传进来的是毫秒
		public static string millisSecToStr(int _time, int mode, bool space = false)
		{
			string value = string.Empty;
			int h = 0, m = 0, s = 0;
			// For example 3723500 gives t = 3723 whole seconds and ms = 500.
			int t = (int)_time/1000;
			int ms = (int)_time%1000;
			if (t <= 0)
			{
				value = "00:00";
				
			}
			else
			{
				
				m = t/60;  
				if (m<60)
				{
					s = (t%60);
					if (space)
					{
						value = unitFormat(m)+" : "+unitFormat(s);
					}
					else 
					{
						value = unitFormat(m)+":"+unitFormat(s);
					}
				}
				else
				{
					// Tracing t = 3723: m = 62, h = 1, then m = 2 and s = 3, giving "01:02:03".
					h = m/60;
					// Returns at once, so mode 1 adds no millisecond part to the capped value.
					if (h > 99)
					{
						if (space)
							return "99 : 59 : 59";
						else
							return "99:59:59";
					}
					m = (m%60);
					s = (t-h*3600-m*60);
					if (space)
					{
						value = unitFormat(h)+" : "+unitFormat(m)+" : "+unitFormat(s);
					}
					else 
					{
						value = unitFormat(h)+":"+unitFormat(m)+":"+unitFormat(s);
					}
				}
			}
			// The suffix is added even when t is zero, so 500 in mode 1 gives "00:00:500".
			if (mode == 1)
			{
				if (space)
					value = value + " : " + unitFormatMs (ms);
				else
					value = value + ":" + unitFormatMs (ms);
			}
			return value;
		}

		//传进来的为秒
		public static string secToMmSs(int time)
		{
			string value = string.Empty;
			int h = 0, m = 0, s = 0;

			if (time <= 0)
			{
				return "00:00";
			}
			
			m = time/60;  
			if (m<60)
			{
				s = (time%60);
				value = unitFormat(m)+":"+unitFormat(s);
			}
			else
			{
				h = m/60;
				if (h > 99)
				{
					return "99:59:59";
				}
				m = (m%60);
				s = (time-h*3600-m*60);
				value = unitFormat(h)+":"+unitFormat(m)+":"+unitFormat(s);
			}

			return value;
		}

		//传进来的是mm:ss:xxx格式时间转为毫秒
        public static int timerStrToMilliSecond(string timerStr) {
			int retValue = -1;
			if(string.IsNullOrEmpty(timerStr)) {
				return -1;
			}
			string[] parts = timerStr.Split(':');
			if(parts == null || parts.Length < 3) {
				return -1;
			}
			int m = 0, s = 0, ms = 0;
			// Only the first three parts are read, and any failed parse leaves -1; "01:02:003"
			// gives 62003.
			if(int.TryParse(parts[0], out m) && int.TryParse(parts[1], out s) && int.TryParse(parts[2], out ms)) {
				retValue = m * 60 * 1000;
				retValue += s * 1000;
				retValue += ms;
			}

			return retValue;
		}

		public static string unitFormatMs(int i)
		{
			string retStr = null;
			// Pads to three digits, so 7 becomes "007".
			if (i >= 0 && i < 10)
				retStr = "00" + i;
			else if (i < 100)
				retStr = "0" + i;
			else
				retStr = "" + i;
			return retStr;
		}
		
		public static string unitFormat(int i)
		{
			string retStr = null;
			if (i >= 0 && i < 10)
				retStr = "0" + i;
			else
				retStr = "" + i;
			return retStr;
		}
	}
}
