/*
 * Formats a DateTime for display as date only, date with 24-hour time, or time only. The slash and
 * colon print the current culture's separators.
 */
namespace Pelravel.Web.Morema.Client.Extensions;

public static class DateTimeFormatter
{
    public static string FormatDateOnlyDisplay(this DateTime value)
    {
        return value.ToString($"dd/MM/yyyy");
    }
    public static string FormatDateTimeDisplay(this DateTime value)
    {
        return value.ToString($"dd/MM/yyyy HH:mm");
    }

    public static string FormatTimeOnlyDisplay(this DateTime value)
    {
        return value.ToString("HH:mm");
    }
}
