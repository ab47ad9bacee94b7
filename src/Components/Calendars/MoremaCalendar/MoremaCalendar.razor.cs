using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Pelravel.Web.Morema.Client.Models.Enum;
using Pelravel.Web.Morema.Shared.Option.Culture;
using Pelravel.Web.Morema.Shared.Options.Culture;
using Syncfusion.Blazor.Schedule;

namespace Pelravel.Web.Morema.Client.Components.Calendars.MoremaCalendar
{
    /// <summary>
    /// Represents a calendar component with support for various views, event templates, localization, and customization.
    /// </summary>
    public partial class MoremaCalendar
    {
    }
}
