using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Pelravel.Web.Morema.Client.Components.Datagrid.GridColumnGenerator;
using Pelravel.Web.Morema.Services.DynamicConfiguration;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Models;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Settings;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Navigations;
using System.Dynamic;

namespace Pelravel.Web.Morema.Client.Components.Datagrid;

public partial class MoremaGrid : ComponentBase, IDisposable
{
    [Inject]
    public IServiceProvider ServiceProvider { get; set; } = null!;

    [Inject]
    public NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    public IDynamicUserSettings<DatagridSettings> DataGridSettings { get; set; } = null!;

    [Inject]
    public IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// The logical name of the entity to be managed.
    /// </summary>
    [Parameter]
    public string ResourceType { get; set; } = null!;

    /// <summary>
    /// Id of the resource to fetch data for
    /// </summary>
    [Parameter]
    public Guid? ResourceId { get; set; }

    [Parameter]
    public DateTime? StartDateTime { get; set; }

    [Parameter]
    public DateTime? EndDateTime { get; set; }

    public string ContainerId { get; set; } = $"MoremaGrid_{Guid.NewGuid():n}";

    /// <summary>
    /// Called when a record is cllicked twice in sequence.
    /// This is used to navigate to the detail view of a record.
    /// </summary>
    [Parameter]
    public EventCallback<RecordDoubleClickEventArgs<ExpandoObject>> OnRecordDoubleClick { get; set; }

    public IDataGridColumnGenerator DataGridColumnGenerator { get; set; } = null!;

    public Type DataAdaptorType { get; set; } = null!;
    public Query QueryParams { get; set; } = new();

    public List<GridColumn> Columns { get; set; } = null!;
    public SfGrid<ExpandoObject> Grid { get; set; } = null!;
    public bool Initialized { get; set; } = false;
    public string GridHeight { get; set; } = null!;
    public string GridWidth { get; set; } = null!;
 
    /// <summary>
    /// Runs before the first render, while Initialized is false and only the skeleton is shown. The
    /// container div is already rendered around the skeleton, so its size can be read here.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await DataGridSettings.PerformInitializationAsync();

        var containerSize = await GetContainerSize(ContainerId);

        GridWidth = containerSize.Width.ToString();
        GridHeight = containerSize.Height.ToString();

        PageSize = DataGridSettings.Value.PageSize;
        PageSizes = DataGridSettings.Value.PageSizes;

        // Both services are keyed by ResourceType and resolved as required, so a type with no
        // registered generator or adaptor throws here and the grid never initializes.
        DataGridColumnGenerator = ServiceProvider.GetRequiredKeyedService<IDataGridColumnGenerator> (ResourceType);
        var dataAdaptor = ServiceProvider.GetRequiredKeyedService<Syncfusion.Blazor.DataAdaptor>(ResourceType);

        // The data manager is given the adaptor's type rather than this instance.
        DataAdaptorType = dataAdaptor.GetType();
        Columns = await DataGridColumnGenerator.GenerateColumnsModels();
        // Set last, so the grid markup and the resize and page-size handlers only act once the
        // settings, size, page options and columns are all in place.
        Initialized = true;
    }

    /// <summary>
    /// Handles the double-click event on a grid record, and triggers navigation to the detail view
    /// by invoking the OnRecordDoubleClick callback.
    /// </summary>
    private async Task GoToRecordDetail(RecordDoubleClickEventArgs<ExpandoObject> record)
    {
        await OnRecordDoubleClick.InvokeAsync(record);
    }

    /// <summary>
    /// Available options for the number of items displayed per page.
    /// </summary>
    public string[] PageSizes { get; set; } = null!;

    /// <summary>
    /// Number of items displayed per page, taken from user settings.
    /// </summary>
    public int PageSize { get; set; }

    /// <summary>
    /// Invoked when a command column action is performed.
    /// </summary>
    [Parameter]
    public EventCallback<CommandClickEventArgs<ExpandoObject>> CommandColumnClicked { get; set; }

    private async Task OnColumnVisibilityChanged(ColumnVisibilityChangedEventArgs obj)
    {
        await SaveColumnSettingsAsync();
    }

    /// <summary>
    /// Saves the current column visibility settings to the user's settings and refreshes the grid.
    /// </summary>
    private async Task SaveColumnSettingsAsync()
    {
        // The visible fields are saved in display order, so a column reorder is stored as well as
        // a show or hide.
        var visibleColumns = Grid.Columns
            .Where(c => c.Visible)
            .OrderBy(c => c.Index)
            .Select(c => c.Field)
            .ToList();
 
        await DataGridColumnGenerator.SetVisibleColumnsAsync(visibleColumns);
        await Grid.Refresh();

        StateHasChanged();
    }

    public async Task ColumnReorderedHandler(ColumnReorderedEventArgs args)
    {
        await SaveColumnSettingsAsync();
    }

    /// <summary>
    /// Handles the click event on the toolbar buttons, such as export to Excel or PDF.
    /// </summary>
    public async Task ToolbarClickHandler(ClickEventArgs args)
    {
        // Toolbar item ids end in a fixed suffix for each export type, so matching the end of the
        // id is enough to tell which button was clicked.
        if (args.Item.Id.EndsWith("_pdfexport"))
        {
            await Grid.ExportToPdfAsync();
        }
        if (args.Item.Id.EndsWith("_excelexport"))
        {
            await Grid.ExportToExcelAsync();
        }
        if (args.Item.Id.EndsWith("_csvexport"))
        {
            await Grid.ExportToCsvAsync();
        }
    }
     
    /// <summary>
    /// Invoked when an action is completed, such as sorting, paging, or filtering the grid.
    /// </summary>
    private async Task ActionCompleteHandler(ActionEventArgs<ExpandoObject> args)
    {
        // Action events can arrive before initialization, when the settings values are not yet
        // loaded.
        if (Initialized)
        {
            // The page size the user picks in the pager is copied into the user settings, which
            // keeps it for later loads. Nothing is written when it already matches.
            if (!DataGridSettings.Value.PageSize.Equals(Grid.PageSettings.PageSize))
            {
                DataGridSettings.Value.PageSize = Grid.PageSettings.PageSize;
            }
        }
    }

    public async Task SetGridHeightAndWidth(double height, double width)
    {
        // Resize callbacks that arrive before initialization are ignored. The size read in
        // OnInitializedAsync covers that period.
        if (Initialized)
        {

            // Fractions are truncated, so a width of 812.7 becomes "812".
            GridWidth = ((int)width).ToString();
            GridHeight = ((int)height).ToString();
            await Grid.Refresh();

            StateHasChanged();
        }
    }
    private DotNetObjectReference<MoremaGrid>? callbackRef;

    [JSInvokable]
    public async Task OnResize(double width, double height)
    {
        // The arguments passed in are not used; the size is read again from the container, so the
        // 130 reduction is applied here too.
        var newSize = await GetContainerSize(ContainerId);
        // Height comes first in this call, which is the reverse of OnResize's own parameter order.
        await SetGridHeightAndWidth(newSize.Height, newSize.Width);
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
        // callbackRef may never have been created, hence the null check.
        callbackRef?.Dispose();
    }

    private async Task<ContainerSize> GetContainerSize(string containerId)
    {
        var retries = 0;
        ContainerSize result;
        // Up to four calls are made, with waits of 50, 100 and 150 ms between them; the fourth
        // failure is rethrown to the caller. This lets the size lookup ride out the
        // container element not being in the page yet.
        while (true)
        {
            try
            {
                // The reference lets the script call OnResize when the container changes size.
                var size = await JS.InvokeAsync<ContainerSize>(identifier: "getContainerSize", containerId, callbackRef ??= DotNetObjectReference.Create(this));
                result = FixContainerSize(size.Width, size.Height);
                break;
            }
            catch
            {
                retries += 1;
                if (retries > 3)
                {
                    throw;
                }
                await Task.Delay(retries * 50);
            }
        }
        return result;
    }

    /// <summary>
    /// Forwards the CommandClicked parameter to the parent component.
    /// </summary>
    /// <param name="args">Additional parameters of clicked command</param>
    private async Task OnCommandClicked(CommandClickEventArgs<ExpandoObject> args)
    {
        await CommandColumnClicked.InvokeAsync(args);
    }

    /// <summary>
    /// Reduces the size of the container.
    /// </summary>
    /// <param name="width">Current width of the container.</param>
    /// <param name="height">Current height of the container.</param>
    /// <returns>A record containing a modified width and height</returns>
    public static ContainerSize FixContainerSize(double width, double height)
    {
        return new ContainerSize
        {
            Width = width,
            Height = height - 130
        };
    }

    public class ContainerSize
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
