// Stand-in for Syncfusion's SfGrid: reads pages through the data manager's adaptor, raises the grid
// events and exports files. Not Syncfusion's code.
using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Stubs.Blazor.Sf;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.Navigations;

namespace Syncfusion.Blazor.Grids;

/// <summary>Grid over a custom adaptor with paging, sorting, toolbar search, column chooser, reordering and export.</summary>
public partial class SfGrid<TValue> : GridHost
{
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Parameter] public RenderFragment? ChildContent { get; set; }
    /// <summary>The columns in display order; reordering moves them within this list.</summary>
    [Parameter] public List<GridColumn>? Columns { get; set; }
    [Parameter] public Query? Query { get; set; }
    [Parameter] public string[]? Toolbar { get; set; }
    [Parameter] public bool AllowPaging { get; set; }
    [Parameter] public bool AllowSorting { get; set; }
    [Parameter] public bool AllowReordering { get; set; }
    [Parameter] public bool AllowSelection { get; set; } = true;
    [Parameter] public bool EnableHover { get; set; } = true;
    [Parameter] public string? Height { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public double RowHeight { get; set; }
    // Taken from the caller's markup; the stand-in has one way of doing each.
    [Parameter] public ColumnQueryModeType ColumnQueryMode { get; set; }
    [Parameter] public bool AllowResizing { get; set; }
    [Parameter] public bool ShowColumnChooser { get; set; }
    [Parameter] public bool AllowExcelExport { get; set; }
    [Parameter] public bool AllowPdfExport { get; set; }
    [Parameter] public bool EnableVirtualization { get; set; }
    [Parameter] public bool EnablePersistence { get; set; }
    [Parameter] public GridLine GridLines { get; set; }

    internal GridEvents<TValue>? Events { get; set; }

    private readonly string _id = "grid_" + Guid.NewGuid().ToString("N")[..8];
    private List<GridColumn>? _columns;
    private List<object> _rows = new();
    private int _count, _page = 1, _version;
    private string? _sortField, _sortDir, _search, _querySignature;
    private bool _loaded, _chooserOpen;
    private GridColumn? _drag;
    private object? _selected;
    private DataAdaptor? _adaptor;

    private IEnumerable<GridColumn> Shown => (Columns ?? new()).Where(c => c.Visible);
    private int Size => Math.Max(1, PageSettings.PageSize);
    private int Pages => Math.Max(1, (_count + Size - 1) / Size);

    protected override async Task OnParametersSetAsync()
    {
        if (!ReferenceEquals(Columns, _columns))
        {
            _columns = Columns;
            Renumber();
        }
        var signature = Query?.Signature;
        if (_loaded && signature != _querySignature)
        {
            _querySignature = signature;
            _page = 1;
            await LoadAsync();
        }
        _querySignature = signature;
    }

    /// <summary>The first read waits for the first render, when the data manager and settings children exist.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender) await LoadAsync();
    }

    internal override void PagingChanged()
    {
        if (!_loaded) return;
        _page = 1;
        _ = LoadAsync();
    }

    /// <summary>Reads the current page again.</summary>
    public Task Refresh() => LoadAsync();

    /// <summary>
    /// Exports run whether or not AllowExcelExport or AllowPdfExport is set, unlike Syncfusion's
    /// grid, which exports only when the matching option is true.
    /// </summary>
    public async Task ExportToCsvAsync() => await ExportAsync("Export.csv", "text/csv", GridExport.Csv);

    public async Task ExportToExcelAsync() => await ExportAsync("Export.xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", GridExport.Xlsx);

    public async Task ExportToPdfAsync() => await ExportAsync("Export.pdf", "application/pdf", GridExport.Pdf);

    /// <summary>Exports every row of the current search and sort, in the shown columns that have a header.</summary>
    private async Task ExportAsync(string fileName, string type, Func<string[], List<object?[]>, byte[]> write)
    {
        var columns = Shown.Where(c => !string.IsNullOrEmpty(c.HeaderText) && !string.IsNullOrEmpty(c.Field)).ToList();
        var (rows, _) = await ReadAsync(0, Math.Max(_count, Size));
        var bytes = write(columns.Select(c => c.HeaderText!).ToArray(), rows.Select(r => columns.Select(c => Fields.Get(r, c.Field)).ToArray()).ToList());
        await JS.InvokeVoidAsync("sfStubDownload", fileName, type, bytes);
    }

    private async Task LoadAsync()
    {
        _loaded = true;
        var version = ++_version;
        try
        {
            var (rows, count) = await ReadAsync(AllowPaging ? (_page - 1) * Size : 0, AllowPaging ? Size : 0);
            if (version != _version) return;
            (_rows, _count) = (rows, count);
        }
        catch (Exception e)
        {
            if (version != _version) return;
            (_rows, _count) = (new(), 0);
            // A failed read is written to the console, and the grid shows no rows and still raises
            // OnActionComplete, unlike Syncfusion's grid, which reports the failure through its
            // OnActionFailure event.
            Console.Error.WriteLine($"Grid read failed: {e}");
        }
        StateHasChanged();
        if (Events is not null) await Events.OnActionComplete.InvokeAsync(new ActionEventArgs<TValue>());
    }

    private async Task<(List<object> Rows, int Count)> ReadAsync(int skip, int take)
    {
        if (AdaptorType is null) return (new(), 0);
        _adaptor ??= (DataAdaptor)ActivatorUtilities.GetServiceOrCreateInstance(Services, AdaptorType);
        var search = Query?.Searches.ToList() ?? new();
        // The search looks in the shown columns, or in all chooser columns while none is shown.
        var searchable = (Columns ?? new()).Where(c => c.ShowInColumnChooser && !string.IsNullOrEmpty(c.Field)).ToList();
        var fields = (searchable.Any(c => c.Visible) ? searchable.Where(c => c.Visible) : searchable).Select(c => c.Field!).ToList();
        if (!string.IsNullOrWhiteSpace(_search) && fields.Count > 0)
            search.Add(new SearchFilter { Key = _search, Fields = fields, Operator = "contains", IgnoreCase = true });
        var request = new DataManagerRequest
        {
            Skip = skip,
            Take = take,
            RequiresCounts = true,
            Search = search,
            Sorted = _sortField is null ? null : new() { new Sort { Name = _sortField, Direction = _sortDir! } },
            Params = Query is null ? null : new Dictionary<string, object?>(Query.Params),
        };
        var result = await _adaptor.ReadAsync(request);
        if (result is DataResult data) return (data.Result?.Cast<object>().ToList() ?? new(), data.Count);
        var list = (result as IEnumerable)?.Cast<object>().ToList() ?? new();
        return (list, list.Count);
    }

    private void Renumber()
    {
        for (var i = 0; i < Columns?.Count; i++) Columns[i].Index = i;
    }

    private string ItemId(string item) => $"{_id}_{item.ToLowerInvariant()}";

    private string ItemText(string item) => L("Grid_" + item[..1].ToUpperInvariant() + item[1..].ToLowerInvariant());

    private static string Align(TextAlign align) => align switch { TextAlign.Center => "text-center", TextAlign.Right => "text-end", _ => "" };

    private async Task OnToolbar(string item)
    {
        if (item == "ColumnChooser") _chooserOpen = !_chooserOpen;
        if (Events is not null) await Events.OnToolbarClick.InvokeAsync(new ClickEventArgs { Item = new ItemModel { Id = ItemId(item) } });
    }

    private async Task OnSearch(ChangeEventArgs e)
    {
        _search = e.Value?.ToString();
        _page = 1;
        await LoadAsync();
    }

    private async Task Toggle(GridColumn column, bool visible)
    {
        column.Visible = visible;
        if (Events is not null) await Events.ColumnVisibilityChanged.InvokeAsync(new ColumnVisibilityChangedEventArgs());
    }

    /// <summary>Header click: ascending, then descending, then unsorted.</summary>
    private async Task SortBy(GridColumn column)
    {
        if (!AllowSorting || string.IsNullOrEmpty(column.Field)) return;
        (_sortField, _sortDir) = _sortField != column.Field ? (column.Field, "Ascending")
            : _sortDir == "Ascending" ? (column.Field, "Descending") : ((string?)null, (string?)null);
        await LoadAsync();
    }

    /// <summary>Moves the dragged column to the place of the one it is dropped on.</summary>
    private async Task Drop(GridColumn target)
    {
        var source = _drag;
        _drag = null;
        if (Columns is null || source is null || source == target || !AllowReordering || !source.AllowReordering || !target.AllowReordering) return;
        var to = Columns.IndexOf(target);
        Columns.Remove(source);
        Columns.Insert(to, source);
        Renumber();
        if (Events is not null) await Events.ColumnReordered.InvokeAsync(new ColumnReorderedEventArgs());
    }

    private async Task DoubleClick(object row)
    {
        if (Events is not null) await Events.OnRecordDoubleClick.InvokeAsync(new RecordDoubleClickEventArgs<TValue> { RowData = row is TValue value ? value : default });
    }

    private async Task GoTo(int page)
    {
        if (page < 1 || page > Pages || page == _page) return;
        _page = page;
        await LoadAsync();
    }

    private async Task OnPageSize(ChangeEventArgs e)
    {
        if (!int.TryParse(e.Value?.ToString(), out var size) || size == PageSettings.PageSize) return;
        PageSettings.Pick(size);
        _page = 1;
        await LoadAsync();
    }

    private IEnumerable<int> Sizes() => (PageSettings.PageSizes ?? Array.Empty<string>())
        .Select(s => int.TryParse(s, out var n) ? n : 0).Append(PageSettings.PageSize).Where(n => n > 0).Distinct().Order();

    private IEnumerable<(string Label, int Page, bool Number)> PagerButtons()
    {
        yield return ("«", 1, false);
        yield return ("‹", _page - 1, false);
        var first = Math.Max(1, Math.Min(_page - 2, Pages - 4));
        for (var page = first; page <= Math.Min(Pages, first + 4); page++) yield return (page.ToString(), page, true);
        yield return ("›", _page + 1, false);
        yield return ("»", Pages, false);
    }
}
