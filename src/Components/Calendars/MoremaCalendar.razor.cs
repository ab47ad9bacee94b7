/*
 * Renders a Syncfusion schedule for items of type T that fills its parent. The same DataSource
 * list goes both to a schedule resource and to the event settings, which map the item properties
 * Subject, Location, Description, StartTime and EndTime to the schedule's event fields. The views
 * shown come from the Views parameter, each converted by ToSfView. SelectedDate is bound two ways:
 * the schedule receives it and writes any date change back, so this component rerenders with the
 * new date.
 */
using AutoInterfaceAttributes;
using Microsoft.AspNetCore.Components;
using Pelravel.Web.Morema.Client.Components.Outputs;
using Pelravel.Web.Morema.Shared.Models;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Lists;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Schedule;
using Syncfusion.Blazor.SplitButtons;
using Syncfusion.Blazor.Navigations;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;

namespace Pelravel.Web.Morema.Client.Components.Calendars
{
    /// <summary>
    /// Wraps a Syncfusion schedule showing items of type T in the given views with fixed field
    /// mappings.
    /// Represents a calendar component with support for various views, event templates, localization, and customization.
    /// </summary>
    [AutoInterface(Inheritance = [typeof(ComponentBase)])]
    public class MoremaCalendar<T> : ComponentBase
    {
        /// <summary>
        /// Must be set before the first render: the views fragment enumerates it with foreach, so a
        /// null list throws, and an empty list adds no ScheduleView entries.
        /// </summary>
        [Parameter]
        public List<CalendarView> Views { get; set; }

        /// <summary>
        /// Defaults to DateTime.Today, which is today at midnight. Dates picked in the schedule are
        /// stored here only, because no changed-callback is exposed to the parent, and a later
        /// parameter set from the parent replaces the stored date.
        /// </summary>
        [Parameter]
        public DateTime SelectedDate { get; set; } = DateTime.Today;

        /// <summary>
        /// The same list instance is handed to both ScheduleResource and ScheduleEventSettings.
        /// </summary>
        [Parameter]
        public List<T> DataSource { get; set; }

        /// <summary>
        /// Builds the schedule through RenderTreeBuilder calls. The integer in each call is the
        /// frame's sequence number, which Blazor uses to match frames between renders, so each must
        /// stay a fixed literal.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<SfSchedule<T>>(0);
            __builder.AddComponentParameter(1, "Width", "100%");
            __builder.AddComponentParameter(2, "Height", "100%");
            __builder.AddComponentParameter(3, "SelectedDate", SelectedDate);
            // The inferred callback assigns the schedule's new date to SelectedDate. Because it is
            // created with this as receiver, Blazor rerenders this component afterwards, and that
            // render passes the updated date back in.
            __builder.AddComponentParameter(4, "SelectedDateChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DateTime>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => SelectedDate = __value, SelectedDate)));
            __builder.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<ScheduleGroup>(6);
                __builder2.AddComponentParameter(7, "EnableCompactView", false);
                // Resources is an empty array, so the group names no resource to group by; the
                // ScheduleResource below still receives DataSource.
                __builder2.AddComponentParameter(8, "Resources", System.Array.Empty<string>());
                __builder2.AddAttribute(9, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<ScheduleResource<T, T>>(10);
                    __builder3.AddComponentParameter(11, "DataSource", DataSource);
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(12, "\n    ");
                // The event settings are opened with T so the generic item type is passed on.
                __builder2.OpenComponent<ScheduleEventSettings<T>>(13);
                __builder2.AddComponentParameter(14, "DataSource", DataSource);
                __builder2.AddAttribute(15, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    // Each field's Name is the property of T the schedule reads, so T must expose
                    // Subject, Location, Description, StartTime and EndTime under exactly these
                    // names. Each Title is the label the schedule shows for that field.
                    __builder3.OpenComponent<ScheduleField>(16);
                    __builder3.AddAttribute(17, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<FieldSubject>(18);
                        __builder4.AddComponentParameter(19, "Title", "Travel Summary");
                        __builder4.AddComponentParameter(20, "Name", "Subject");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(21, "\n            ");
                        __builder4.OpenComponent<FieldLocation>(22);
                        __builder4.AddComponentParameter(23, "Title", "Place");
                        __builder4.AddComponentParameter(24, "Name", "Location");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(25, "\n            ");
                        __builder4.OpenComponent<FieldDescription>(26);
                        __builder4.AddComponentParameter(27, "Title", "Comments");
                        __builder4.AddComponentParameter(28, "Name", "Description");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(29, "\n            ");
                        __builder4.OpenComponent<FieldStartTime>(30);
                        __builder4.AddComponentParameter(31, "Title", "Departure Time");
                        __builder4.AddComponentParameter(32, "Name", "StartTime");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(33, "\n            ");
                        __builder4.OpenComponent<FieldEndTime>(34);
                        __builder4.AddComponentParameter(35, "Title", "Arrival Time");
                        __builder4.AddComponentParameter(36, "Name", "EndTime");
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(37, "\n    ");
                __builder2.OpenComponent<ScheduleViews>(38);
                __builder2.AddAttribute(39, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    // The page passes the views (Booking gives every CalendarView); the order of
                    // the list sets the order of the views.
                    foreach (var view in Views)
                    {
                        // Each loop pass reuses sequence numbers 40 and 41, as Blazor expects for
                        // repeated content. With no key set, entries are matched by position
                        // between renders.
                        __builder3.OpenComponent<ScheduleView>(40);
                        __builder3.AddComponentParameter(41, "Option", ToSfView(view));
                        __builder3.CloseComponent();
                    }
                }
                ));
                __builder2.CloseComponent();
            }
                ));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Translates CalendarView into the Syncfusion View of the same name, with an explicit arm
        /// for each of the six handled members. Any other value, such as an integer cast to
        /// CalendarView, throws InvalidDataException and aborts the render.
        /// </summary>
        private static Syncfusion.Blazor.Schedule.View ToSfView(CalendarView view)
        {
            return view switch
            {
                CalendarView.Day => Syncfusion.Blazor.Schedule.View.Day,
                CalendarView.WorkWeek => Syncfusion.Blazor.Schedule.View.WorkWeek,
                CalendarView.Week => Syncfusion.Blazor.Schedule.View.Week,
                CalendarView.Month => Syncfusion.Blazor.Schedule.View.Month,
                CalendarView.Year => Syncfusion.Blazor.Schedule.View.Year,
                CalendarView.Agenda => Syncfusion.Blazor.Schedule.View.Agenda,
                _ => throw new InvalidDataException(),
            };
        }
    }
}
