/*
 * Renders the booking page: a localized title, then either a loading skeleton or a calendar fed
 * with a fixed two-string list and every CalendarView value. IsInitialized picks the branch; it
 * starts true and, being private, can only be changed inside this class.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelravel.Web.Morema.Client.Components.Calendars;
using Pelravel.Web.Morema.Client.Components.Loaders;
using Pelravel.Web.Morema.Client.Services;

namespace Pelravel.Web.Morema.Client.Views.Pages.Resources;

[Route("/booking")]
[Authorize]
public class Booking : ComponentBase
{
    public const string NavigationPath = "/booking";
    [Inject]
    private ILocalizationService LocalizationService { get; set; } = default!;
    private bool IsInitialized = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "title");
        builder.AddContent(1, (string)LocalizationService["booking"]);
        builder.CloseElement();
        if (!IsInitialized)
        {
            builder.OpenComponent<MoremaSkeleton>(2);
            builder.CloseComponent();
            return;
        }
        // Sequence numbers 2 and 3 mark separate source positions, so switching branches lets
        // Blazor's diff replace the skeleton with the calendar rather than patch one into the
        // other.
        builder.OpenComponent<MoremaCalendar<object>>(3);
        builder.AddComponentParameter(4, "DataSource", new List<object> { "hello", "hi" });
        builder.AddComponentParameter(5, "Views", Enum.GetValues<CalendarView>().ToList());
        builder.CloseComponent();
    }
}
