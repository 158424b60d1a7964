/*
 * Extension methods on DateTime for Unix seconds, mapping through a caller's function, time of
 * day, time-zone shifting and adding a time of day.
 */
using JetBrains.Annotations;

namespace Lib.NetExtension.Extensions;

[PublicAPI]
public static class DateTimeExtensions
{
    public static long ToUnixTimeSeconds(this DateTime dateTime)
    {
        // The clock reading is relabelled as UTC, not converted, so a local 12:00 gives the
        // seconds for 12:00 UTC.
        return new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc)).ToUnixTimeSeconds();
    }

    public static T Convert<T>(this DateTime dateTime, Func<DateTime, T> func)
    {
        return func.Invoke(dateTime);
    }

    public static TimeOnly GetTimeOnly(this DateTime dateTime)
    {
        return TimeOnly.FromDateTime(dateTime);
    }
    
    public static DateTime ToDateTimeOfTimeZone(this DateTime dateTime, TimeZoneInfo timeZoneInfo)
    {
        if (dateTime.Kind == DateTimeKind.Utc)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(dateTime, timeZoneInfo);   
        }

        if (dateTime.Kind == DateTimeKind.Local)
        {
            return TimeZoneInfoExtensions.ToAnotherDateTime(TimeZoneInfo.Local, dateTime, timeZoneInfo);
        }

        // Unspecified values come back unchanged, with no zone shift.
        return dateTime;
    }
    
    public static DateTime AddTime(this DateTime dateTime, TimeOnly time)
    {
        // The time is added as a span since midnight, so 22:00 plus 03:00 gives 01:00 the next
        // day.
        return dateTime.Add(time.ToTimeSpan());
    }
}
