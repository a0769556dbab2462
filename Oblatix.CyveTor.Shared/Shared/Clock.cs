using System;

namespace Oblatix.CyveTor.Shared
{
    public static class Clock
    {
        public static DateTime DateTimeNow()
        {
            // This is local time, not UTC, so results depend on the machine's time zone.
            return DateTime.Now;
        }
    }
}
