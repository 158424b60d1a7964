/*
 * Maps time zones to DateTimeKind and converts DateTime values between zones. A zone counts as
 * local or UTC if it is the same instance or has the same Id, so separately obtained instances
 * still match. Conversion goes through TimeZoneInfo.ConvertTime, except that identical zone
 * objects return the input unchanged, and the MinValue and MaxValue sentinels only get their Kind
 * relabelled.
 */
using System;

namespace Lib.NetExtension.Extensions;

public static class TimeZoneInfoExtensions
{
    private static bool IsLocal(this TimeZoneInfo timeZoneInfo)
    {
        return timeZoneInfo == TimeZoneInfo.Local || timeZoneInfo.Id == TimeZoneInfo.Local.Id;
    }

    private static bool IsUtc(this TimeZoneInfo timeZoneInfo)
    {
        return timeZoneInfo == TimeZoneInfo.Utc || timeZoneInfo.Id == TimeZoneInfo.Utc.Id;
    }

    public static DateTimeKind GetDateTimeKind(this TimeZoneInfo timeZoneInfo)
    {
        return timeZoneInfo.IsLocal() ? DateTimeKind.Local
            : (timeZoneInfo.IsUtc() ? DateTimeKind.Utc : DateTimeKind.Unspecified);
    }

    /// <summary>
    /// Converts dateTime with sorce timeZoneInfo representation to dateTime with another timeZoneInfo representation
    /// </summary>
    public static DateTime ToAnotherDateTime(this TimeZoneInfo timeZoneInfo, DateTime dateTime, TimeZoneInfo targetTimeZone)
    {
        // This is a reference comparison, so two distinct instances of the same zone still go
        // through conversion below.
        if (timeZoneInfo == targetTimeZone)
            return dateTime;
        // Sentinels keep their exact value rather than being shifted by an offset; only Kind
        // changes to match the target zone.
        if (dateTime == DateTime.MinValue || dateTime == DateTime.MaxValue)
        {
            DateTimeKind targetDateTimeKind = DateTimeKind.Unspecified;
            if (targetTimeZone.IsLocal())
                targetDateTimeKind = DateTimeKind.Local;
            else if (targetTimeZone.IsUtc())
                targetDateTimeKind = DateTimeKind.Utc;

            if (dateTime.Kind != targetDateTimeKind)
                return DateTime.SpecifyKind(dateTime, targetDateTimeKind);
            return dateTime;
        }
        // ConvertTime checks dateTime's Kind against the source zone and throws ArgumentException
        // when they disagree.
        return TimeZoneInfo.ConvertTime(dateTime, timeZoneInfo, targetTimeZone);
    }

    public static DateTime ToLocalDateTime(this TimeZoneInfo timeZoneInfo, DateTime dateTime)
    {
        if (timeZoneInfo.IsLocal())
            return dateTime;
        return timeZoneInfo.ToAnotherDateTime(dateTime, TimeZoneInfo.Local);
    }
}
