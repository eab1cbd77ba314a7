/*
 * Current Unix time in fractional seconds, read from the UTC system clock.
 */
using System;

namespace QuavoTo
{
    public static class TimeUtil
    {
        public static double SecondsSinceEpoch
        {
            get { return (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds; }
        }
    }
}
