// Stand-in for Syncfusion's SfDropDownList: selection, filtering and the popup, written from the client's
// calls. Not Syncfusion's code.
using Microsoft.AspNetCore.Components;
using Stubs.Blazor.Sf;

namespace Syncfusion.Blazor.DropDowns;

/// <summary>Dropdown over DataSource; the field settings name the text and value properties of an item.</summary>
public partial class SfDropDownList<TValue, TItem> : BaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public IEnumerable<TItem>? DataSource { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public bool AllowFiltering { get; set; }
    [Parameter] public string? FilterBarPlaceholder { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? Attributes { get; set; }

    /// <summary>The selected value; setting it on the component shows the matching item.</summary>
#pragma warning disable BL0007 // the setter re-renders when the value is set on the component
    [Parameter]
    public TValue? Value
    {
        get => _value;
        set
        {
            (_value, _hasValue) = (value, true);
            if (_rendered) InvokeAsync(StateHasChanged);
        }
    }
#pragma warning restore BL0007

    public DropDownListFieldSettings? Fields { get; set; }
    internal DropDownListEvents<TValue, TItem>? Events { get; set; }

    private readonly string _generatedId = "dropdown_" + Guid.NewGuid().ToString("N")[..8];
    private TValue? _value;
    private bool _hasValue, _rendered, _open, _inside;
    private string _filter = string.Empty;
    private ElementReference _filterBox;
    private TaskCompletionSource? _opened;

    private string Id => Attributes?.GetValueOrDefault("id")?.ToString() ?? _generatedId;

    private IEnumerable<TItem> Matches => _hasValue && DataSource is not null
        ? DataSource.Where(i => EqualityComparer<TValue>.Default.Equals(ValueOf(i), _value)) : Enumerable.Empty<TItem>();

    private bool HasSelected => Matches.Any();

    private TItem? Selected => Matches.FirstOrDefault();

    private IEnumerable<TItem> Shown => (DataSource ?? Enumerable.Empty<TItem>())
        .Where(i => _filter.Length == 0 || TextOf(i).Contains(_filter, StringComparison.CurrentCultureIgnoreCase));

    public void Changed() => InvokeAsync(StateHasChanged);

    /// <summary>Opens the popup; completes once it is in the page.</summary>
    public Task ShowPopupAsync()
    {
        if (_open) return Task.CompletedTask;
        (_open, _filter) = (true, string.Empty);
        _opened = new TaskCompletionSource();
        StateHasChanged();
        return _opened.Task;
    }

    public async Task HidePopupAsync()
    {
        if (!_open) return;
        _open = false;
        StateHasChanged();
        if (Events is not null) await Events.Closed.InvokeAsync(new ClosedEventArgs());
    }

    // Attached from here on, so a value set on the component (even in its parent's first
    // OnAfterRender, which runs before this one's) re-renders it.
    protected override void OnInitialized() => _rendered = true;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_opened is null) return;
        _opened.TrySetResult();
        _opened = null;
        if (AllowFiltering) await _filterBox.FocusAsync();
    }

    private string TextOf(TItem? item) =>
        Fields?.Text is { } text ? Stubs.Blazor.Sf.Fields.Text(Stubs.Blazor.Sf.Fields.Get(item, text)) : item?.ToString() ?? string.Empty;

    /// <summary>The item's value field; an item that is itself of the value type is its own value when the field is not.</summary>
    private TValue? ValueOf(TItem item)
    {
        var value = Fields?.Value is { } name ? Stubs.Blazor.Sf.Fields.Get(item, name) : item;
        if (value is TValue typed) return typed;
        if (item is TValue self) return self;
        var type = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        return value is null ? default : (TValue)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    private Task Toggle() => _open ? HidePopupAsync() : ShowPopupAsync();

    private async Task Choose(TItem item)
    {
        Value = ValueOf(item);
        await ValueChanged.InvokeAsync(_value!);
        if (Events is not null) await Events.ValueChange.InvokeAsync(new ChangeEventArgs<TValue, TItem> { ItemData = item });
        await HidePopupAsync();
    }

    /// <summary>Closes when focus has not come back inside shortly after leaving (a click elsewhere).</summary>
    private async Task OnFocusOut()
    {
        _inside = false;
        await Task.Delay(200);
        if (!_inside) await HidePopupAsync();
    }
}

public class DropDownListFieldSettings : BaseComponent
{
    [CascadingParameter] private IDropDownHost? Host { get; set; }
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? Value { get; set; }

    protected override void OnParametersSet()
    {
        if (Host is null) return;
        Host.Fields = this;
        Host.Changed();
    }
}

public class DropDownListEvents<TValue, TItem> : BaseComponent
{
    [CascadingParameter] private SfDropDownList<TValue, TItem>? Owner { get; set; }
    [Parameter] public EventCallback<ChangeEventArgs<TValue, TItem>> ValueChange { get; set; }
    [Parameter] public EventCallback<ClosedEventArgs> Closed { get; set; }

    protected override void OnParametersSet()
    {
        if (Owner is not null) Owner.Events = this;
    }
}

public class ChangeEventArgs<TValue, TItem>
{
    public TItem? ItemData { get; set; }
}

public class ClosedEventArgs { }
