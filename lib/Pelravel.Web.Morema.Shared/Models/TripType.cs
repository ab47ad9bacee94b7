namespace Pelravel.Web.Morema.Shared.Models;

/// <summary>
/// Kind of a trip. Business and Commercial are two names of the same value.
/// </summary>
public enum TripType
{
    Private = 0,
    Business = 1,
    Commercial = Business
}
