/*
 * Formats a TimeSpan as its two largest units, ignoring sign.
 */
namespace Pelravel.Web.Morema.Client.Extensions;

public static class TimeSpanFormatter
{
    public static string FormatElapsedTime(this TimeSpan timespan)
    {
        // The totals choose the unit pair and the components fill it. For example, 1 day 3 h 20
        // min gives 1 d 3 t, 2 h 5 min gives 2 t 5 min, and 45 s gives 0 min 45 s.
        var totalDays = (int)Math.Abs(timespan.TotalDays);
        var totalHours = (int)Math.Abs(timespan.TotalHours);
        var totalMinutes = (int)Math.Abs(timespan.TotalMinutes);

        int days = Math.Abs(timespan.Days);
        int hours = Math.Abs(timespan.Hours);
        int minutes = Math.Abs(timespan.Minutes);
        int seconds = Math.Abs(timespan.Seconds);

        if (totalDays > 0)
        {
            return $"{days} d {hours} t";
        }
        else if (totalHours > 0)
        {
            return $"{hours} t {minutes} min";
        }
        else if (totalMinutes > 0)
        {
            return $"{minutes} min {seconds} s";
        }
        return $"{minutes} min {seconds} s";
    }
}
