using Syncfusion.Blazor.Grids;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.GridColumnGenerator;

/// <summary>
/// Every member is asynchronous, so an implementation can fetch column settings remotely.
/// </summary>
public interface IDataGridColumnGenerator
{
    /// <summary>
    /// Generate non-mutual exclusive syncfusion grid models
    /// </summary>
    Task<List<GridColumn>> GenerateColumnsModels();

    /// <summary>
    /// Set the visible columns
    /// </summary>
    Task SetVisibleColumnsAsync(List<string> columnsVisible);
}
