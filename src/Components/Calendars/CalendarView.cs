/*
 * Calendar display modes with fixed integer values, Day 0 through Agenda 5.
 */
namespace Pelravel.Web.Morema.Client.Components.Calendars;

public enum CalendarView
{
    Day = 0,
    Week = 1,
    WorkWeek = 2,
    Month = 3,
    Year = 4,
    Agenda = 5,
}
