using System;
using Xamarin.Forms;

namespace BatAudit.Utils
{
    public static class DebugHelper
    {
        public enum TraceType
        {
            INFO,
            WARNING,
            ERROR
        }

        public static void ConsoleTrace(string message, TraceType type = TraceType.INFO)
        {
            Console.WriteLine($"[{type}] {message}");
        }
    }

    public static class DateTools
    {
        /// <summary>
        /// Today's local midnight, in UTC.
        /// </summary>
        public static DateTime LocalTodayAtMidnightUtc() => DateTime.Today.ToUniversalTime();
    }

    public static class DoubleExtension
    {
        /// <summary>
        /// Device-independent units to pixels of the device's screen.
        /// </summary>
        public static double ToPhysicalPixel(this double value) => value * Device.Info.ScalingFactor;
    }
}
