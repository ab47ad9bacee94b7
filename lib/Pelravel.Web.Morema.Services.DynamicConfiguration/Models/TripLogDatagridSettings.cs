namespace Pelravel.Web.Morema.Services.DynamicConfiguration.Models;

/// <summary>
/// The trip grid's visible columns (TripViewModel property names), in display order.
/// </summary>
public class TripLogDatagridSettings : DynamicSettings
{
    private string[] _columnsSelected = ["StartedAt", "EndedAt", "OriginAddress", "DestinationAddress", "Length", "TripType"];

    public string[] ColumnsSelected { get => _columnsSelected; set => Set(ref _columnsSelected, value); }
}
