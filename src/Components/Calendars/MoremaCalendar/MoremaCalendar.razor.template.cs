using AutoInterfaceAttributes;
using Microsoft.AspNetCore.Components;

namespace Pelravel.Web.Morema.Client.Components.Calendars.MoremaCalendar;

/// <summary>
/// Represents a calendar component with support for various views, event templates, localization, and customization.
/// </summary>
[AutoInterface(Inheritance = [typeof(ComponentBase)])]
public partial class MoremaCalendar
{
}
