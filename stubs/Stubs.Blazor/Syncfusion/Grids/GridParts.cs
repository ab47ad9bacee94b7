// Stand-in for Syncfusion.Blazor.Grids: columns, settings, events and their arguments, written from the
// client's calls. Not Syncfusion's code.
using Microsoft.AspNetCore.Components;
using Stubs.Blazor.Sf;
using Syncfusion.Blazor.Navigations;

namespace Syncfusion.Blazor.Grids;

public enum TextAlign { Left, Right, Center }
public enum ClipMode { Clip, Ellipsis, EllipsisWithTooltip }
public enum ColumnQueryModeType { All, ExcludeHidden }
public enum GridLine { Default, Horizontal }
public enum SelectionType { Single }
public enum CheckboxSelectionType { Default }
public enum CellSelectionMode { BoxWithBorder }
public enum CommandButtonType { None }

/// <summary>One grid column. The grid sets Index to the column's place and changes Visible from the chooser.</summary>
public class GridColumn
{
    public string? Field { get; set; }
    public string? HeaderText { get; set; }
    /// <summary>Renders a cell; its context is the row.</summary>
    public RenderFragment<object>? Template { get; set; }
    public string? Width { get; set; }
    public TextAlign TextAlign { get; set; }
    public TextAlign? HeaderTextAlign { get; set; }
    public ClipMode ClipMode { get; set; }
    public bool Visible { get; set; } = true;
    public int Index { get; set; }
    public bool AllowReordering { get; set; } = true;
    public bool ShowInColumnChooser { get; set; } = true;
    public bool ShowColumnMenu { get; set; } = true;
    public bool IsPrimaryKey { get; set; }
    public bool IsIdentity { get; set; }
}

/// <summary>Base of cell components that act on their row.</summary>
public class GridCommandColumn : BaseComponent
{
    [Parameter] public CommandButtonType Type { get; set; }
}

/// <summary>Page size and the sizes offered in the pager. A size picked in the pager stays until the parent passes a new one.</summary>
public class GridPageSettings : BaseComponent
{
    [CascadingParameter] private GridHost? Grid { get; set; }
    [Parameter] public int PageSize { get; set; } = 12;
    [Parameter] public string[]? PageSizes { get; set; }

    private int _given = -1;
    private int? _picked;

    protected override void OnParametersSet()
    {
        var changed = PageSize != _given;
        if (changed) (_given, _picked) = (PageSize, null);
        else if (_picked is int picked) PageSize = picked;
        if (Grid is null || (!changed && Grid.PageSettings == this)) return;
        Grid.PageSettings = this;
        Grid.PagingChanged();
    }

    internal void Pick(int size) => PageSize = (_picked = size).Value;
}

/// <summary>Selection options; the stand-in selects single rows.</summary>
public class GridSelectionSettings : BaseComponent
{
    [Parameter] public SelectionType Type { get; set; }
    [Parameter] public CheckboxSelectionType CheckboxMode { get; set; }
    [Parameter] public CellSelectionMode CellSelectionMode { get; set; }
    [Parameter] public bool CheckboxOnly { get; set; }
}

/// <summary>The grid's event callbacks.</summary>
public class GridEvents<TValue> : BaseComponent
{
    [CascadingParameter] private SfGrid<TValue>? Grid { get; set; }
    [Parameter] public EventCallback<CommandClickEventArgs<TValue>> CommandClicked { get; set; }
    [Parameter] public EventCallback<RecordDoubleClickEventArgs<TValue>> OnRecordDoubleClick { get; set; }
    [Parameter] public EventCallback<ColumnVisibilityChangedEventArgs> ColumnVisibilityChanged { get; set; }
    [Parameter] public EventCallback<ClickEventArgs> OnToolbarClick { get; set; }
    [Parameter] public EventCallback<ColumnReorderedEventArgs> ColumnReordered { get; set; }
    [Parameter] public EventCallback<ActionEventArgs<TValue>> OnActionComplete { get; set; }

    protected override void OnParametersSet()
    {
        if (Grid is not null) Grid.Events = this;
    }
}

public class RecordDoubleClickEventArgs<TValue>
{
    /// <summary>The row, or default when the adaptor's rows are not of the grid's type.</summary>
    public TValue? RowData { get; set; }
}

public class CommandClickEventArgs<TValue> { }

public class ActionEventArgs<TValue> { }

public class ColumnVisibilityChangedEventArgs { }

public class ColumnReorderedEventArgs { }
