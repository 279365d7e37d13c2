/*
 * Units a Metric value can carry. Members ending in PerSecond are shown by ParsedMetricUnit with a
 * /Second suffix.
 */
namespace ZALRILIO.Cardiograph.Core.Models
{
    public enum MetricUnit
    {
        /// <summary>
        /// Count is the first member, value 0.
        /// </summary>
        Count,
        Seconds,
        Microseconds,
        Milliseconds,
        Bytes,
        Kilobytes,
        Megabytes,
        Gigabytes,
        Terabytes,
        Bits,
        Kilobits,
        Megabits,
        Gigabits,
        Terabits,
        Percent,
        BytesPerSecond,
        KilobytesPerSecond,
        MegabytesPerSecond,
        GigabytesPerSecond,
        TerabytesPerSecond,
        BitsPerSecond,
        KilobitsPerSecond,
        MegabitsPerSecond,
        GigabitsPerSecond,
        TerabitsPerSecond,
        CountPerSecond,
        None
    }
}
