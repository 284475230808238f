/*
 * Unix time in whole seconds, and back to local time.
 */
using System;

namespace Core.Utilities
{
    public static class TimeUtils
    {
        public static int Now()
        {
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public static DateTime TimestampToDateTime(int timestamp)
        {
            return DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime;
        }
    }
}
