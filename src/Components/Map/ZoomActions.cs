namespace Pelravel.Web.Morema.Client.Components.Map;

/// <summary>
/// The actions ZoomControl reports: one step in, one step out, or back to the start view.
/// </summary>
public enum ZoomActions
{
    Increase,
    Decrease,
    Reset
}
