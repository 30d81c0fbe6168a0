/*
 * Converts between DateTime values and Unix-epoch timestamps in milliseconds or seconds.
 */
using System;

namespace BouncyCastle.PRINERA.Common
{
    public class TimestampHelp
    {

        public static DateTime GetDateTimeByMilliseconds(string timeStamp)
        {
            // The epoch is shifted to local time, so the result is local. long.Parse throws on
            // empty or non-numeric input.
            var dateStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            long unixTimeStamp = long.Parse(timeStamp);

            return dateStart.AddMilliseconds(unixTimeStamp);
        }
        /**
         * @return 获取毫秒级时间戳
         */
        public static long GetMilliSecondTimeSpan()
        {
            DateTime now = DateTime.Now;
            now = now.ToUniversalTime();

            // 621355968000000000 is the tick count of 1970-01-01. Ticks are 100 ns, so dividing by
            // 10000 gives whole milliseconds.
            return (now.Ticks - 621355968000000000L) / 10000;
        }

        /**
         * @return 获取秒级时间戳
         */
        public static long GetSecondTimeSpan()
        {
            DateTime now = DateTime.Now;
            now = now.ToUniversalTime();

            // Dividing by 10000000 truncates to whole seconds.
            return (now.Ticks - 621355968000000000L) / 10000000;
        }
    }
}
