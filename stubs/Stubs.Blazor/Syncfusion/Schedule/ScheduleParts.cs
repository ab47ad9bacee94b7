// Stand-in for Syncfusion.Blazor.Schedule: the child tags that configure SfSchedule, written from the client's
// calls. Not Syncfusion's code.
using Microsoft.AspNetCore.Components;
using Stubs.Blazor.Sf;

namespace Syncfusion.Blazor.Schedule;

public enum View { Day, Week, WorkWeek, Month, Year, Agenda }

/// <summary>Resource grouping; with no resource names nothing is grouped.</summary>
public class ScheduleGroup : Holder
{
    [Parameter] public bool EnableCompactView { get; set; }
    [Parameter] public string[]? Resources { get; set; }
}

public class ScheduleResource<TItem, TValue> : BaseComponent
{
    [Parameter] public IEnumerable<TItem>? DataSource { get; set; }
}

/// <summary>The events to show.</summary>
public class ScheduleEventSettings<TValue> : Holder
{
    [CascadingParameter] private ScheduleHost? Schedule { get; set; }
    [Parameter] public IEnumerable<TValue>? DataSource { get; set; }

    protected override void OnParametersSet()
    {
        if (Schedule is null || ReferenceEquals(Schedule.Events, DataSource)) return;
        Schedule.Events = DataSource;
        Schedule.Changed();
    }
}

public class ScheduleField : Holder { }

/// <summary>Maps a schedule field, named by the class after "Field", to a property of the items.</summary>
public abstract class ScheduleFieldName : BaseComponent
{
    [CascadingParameter] private ScheduleHost? Schedule { get; set; }
    [Parameter] public string? Name { get; set; }
    [Parameter] public string? Title { get; set; }

    protected override void OnParametersSet()
    {
        if (Schedule is null || Name is null) return;
        Schedule.FieldNames[GetType().Name[5..]] = Name;
        Schedule.Changed();
    }
}

public class FieldSubject : ScheduleFieldName { }
public class FieldLocation : ScheduleFieldName { }
public class FieldDescription : ScheduleFieldName { }
public class FieldStartTime : ScheduleFieldName { }
public class FieldEndTime : ScheduleFieldName { }

public class ScheduleViews : Holder { }

/// <summary>A view offered in the schedule's toolbar; the first is shown first.</summary>
public class ScheduleView : BaseComponent, IDisposable
{
    [CascadingParameter] private ScheduleHost? Schedule { get; set; }
    [Parameter] public View Option { get; set; }

    private View? _added;

    protected override void OnParametersSet()
    {
        if (Schedule is null || _added == Option) return;
        if (_added is { } old) Schedule.Views.Remove(old);
        Schedule.Views.Add((_added = Option).Value);
        Schedule.Changed();
    }

    public void Dispose()
    {
        if (_added is { } view && Schedule?.Views.Remove(view) == true) Schedule.Changed();
    }
}
