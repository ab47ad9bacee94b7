namespace Pelravel.Web.Morema.Client.Components.Map;

/// <summary>
/// How MoremaMap draws its data source. Line is the default; Route is drawn as a line.
/// </summary>
public enum LayerType
{
    Line,
    Point,
    Polygon,
    Route
}
