namespace Pelravel.Web.Morema.Services.DynamicConfiguration.Models;

/// <summary>
/// The vehicle grid's visible columns (resource field names), in display order.
/// </summary>
public class VehicleDatagridSettings : DynamicSettings
{
    private string[] _columnsSelected = [];

    public string[] ColumnsSelected { get => _columnsSelected; set => Set(ref _columnsSelected, value); }
}
