/*
 * Holds four switches for the trip grid's icon columns, each on by default. A change through a
 * setter raises PropertyChanged via the base Set, and the user settings service saves on that.
 */
namespace Pelravel.Web.Morema.Services.DynamicConfiguration.Models;

/// <summary>
/// Which icon columns the trip grid shows.
/// </summary>
public class TripLogFeatureSettings : DynamicSettings
{
    private bool _expenses = true;
    private bool _attachments = true;
    private bool _tripRouteMap = true;
    private bool _comments = true;

    public bool Expenses { get => _expenses; set => Set(ref _expenses, value); }
    public bool Attachments { get => _attachments; set => Set(ref _attachments, value); }
    public bool TripRouteMap { get => _tripRouteMap; set => Set(ref _tripRouteMap, value); }
    public bool Comments { get => _comments; set => Set(ref _comments, value); }
}
