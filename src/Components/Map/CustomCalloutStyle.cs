using Mapsui.Styles;

namespace Pelravel.Web.Morema.Client.Components.Map;

/// <summary>
/// Callout whose title and content are read from the feature fields named by TitleKey and
/// ContentKey; drawn by CustomCalloutRenderer.
/// </summary>
public class CustomCalloutStyle : CalloutStyle
{
    public string TitleKey { get; set; } = "Name";

    /// <summary>
    /// The field holds a dictionary; each entry is shown as one "key: value" line.
    /// </summary>
    public string ContentKey { get; set; } = string.Empty;

    public Font ContentFont { get; set; } = new();
    public Color ContentFontColor { get; set; } = Color.Black;
    public Color BackgroundColor { get; set; } = Color.White;
    public double RectRadius { get; set; }
    public double ShadowWidth { get; set; }

    /// <summary>
    /// Set when the feature's content changed; the renderer clears it once it has drawn the new content.
    /// </summary>
    public bool Invalidated { get; set; }
}
