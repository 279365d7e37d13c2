/*
 * Extension method that snaps a DateTime to a quarter-hour mark within the same or the next hour.
 * Seconds and smaller units are discarded in every branch.
 */
using System;

namespace ZALRILIO.Cardiograph.Core.Helper
{
    public static class DateTimeHelper
    {
        public static DateTime RoundToNearestFifteen(this DateTime inputDateTime)
        {
            // Only the minute picks the band: 14:06 gives 14:00, 14:07 gives 14:15, 14:22 gives
            // 14:30 and 14:51 gives 14:45.
            int Minutes = inputDateTime.Minute;
            // Round down
            if (Minutes >= 0 && Minutes < 7)
            {
                return new DateTime(inputDateTime.Year, inputDateTime.Month, inputDateTime.Day, inputDateTime.Hour, 0, 0);
            }
            else if (Minutes >= 7 && Minutes < 22)
            {
                return new DateTime(inputDateTime.Year, inputDateTime.Month, inputDateTime.Day, inputDateTime.Hour, 15, 0);
            }
            else if (Minutes >= 22 && Minutes < 37)
            {
                return new DateTime(inputDateTime.Year, inputDateTime.Month, inputDateTime.Day, inputDateTime.Hour, 30, 0);
            }
            else if (Minutes >= 37 && Minutes < 52)
            {
                return new DateTime(inputDateTime.Year, inputDateTime.Month, inputDateTime.Day, inputDateTime.Hour, 45, 0);
            }
            else
            {
                // Minutes 52 to 59 move to the next hour. At 23:55 the hour would reach 24, so the
                // date is advanced one day and the time becomes 00:00.
                int nextHour = inputDateTime.Hour + 1;
                var nextDate = inputDateTime.AddDays(1);
                if (nextHour > 23)
                {
                    return new DateTime(nextDate.Year, nextDate.Month, nextDate.Day, 0, 0, 0);
                }
                else
                {
                    return new DateTime(inputDateTime.Year, inputDateTime.Month, inputDateTime.Day, nextHour, 0, 0);
                }
            }
        }
    }
}
