/*
 * Compares DateTime values by calendar date only and formats them with the invariant culture.
 */
namespace Lordatec.Framework;

using System.Globalization;

public static class DateTimeExtension
{
    public static bool IsSameDateAs( this DateTime dateTime1, DateTime dateTime2 )
    {
        // Time of day and Kind are ignored; nothing is converted.
        return (dateTime1.Year == dateTime2.Year) && (dateTime1.Month == dateTime2.Month) && (dateTime1.Day == dateTime2.Day);
    }

    public static string ToInvariantString(this DateTime dateTime, string format)
    {
        return dateTime.ToString(format, CultureInfo.InvariantCulture);
    }
}
