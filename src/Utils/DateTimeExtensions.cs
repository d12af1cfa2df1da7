using System;

namespace MyBlocks.Utils
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Milliseconds since the Unix epoch. Local times are converted to UTC first; UTC and
        /// unspecified times are taken as UTC.
        /// </summary>
        public static long ToMilliseconds(this DateTime dateTime)
        {
            DateTime utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
            return (utc.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
        }
    }
}
