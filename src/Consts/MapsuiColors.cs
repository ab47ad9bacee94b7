/*
 * Defines the app's palette as Mapsui colours, parsed from hex strings once when the class is
 * first used. A WithAlpha extension builds translucent variants of them.
 */
using Mapsui.Styles;

namespace Pelravel.Web.Morema.Client.Consts;

public static class MapsuiColors
{
    public static readonly Color AttentionError = Color.FromString("#9C5C4D");
    public static readonly Color AttentionSuccess = Color.FromString("#5A7569");
    public static readonly Color AttentionWarning = Color.FromString("#FECD85");
    public static readonly Color Dark = Color.FromString("#43403C");
    public static readonly Color Dim = Color.FromString("#B5B5B5");
    public static readonly Color Disabled = Color.FromString("#D5D5D5");
    public static readonly Color Info = Color.FromString("#C6DAE5");
    public static readonly Color Light = Color.FromString("#FCFBFA");
    public static readonly Color Primary = Color.FromString("#F0EAE4");
    public static readonly Color Secondary = Color.FromString("#3F5568");
    /// <summary>
    /// TextDark repeats Dark's value and TextLight repeats Light's, so each role can be changed on
    /// its own later.
    /// </summary>
    public static readonly Color TextDark = Color.FromString("#43403C");
    public static readonly Color TextLight = Color.FromString("#FCFBFA");

    /// <summary>
    /// Keeps R, G and B and replaces only alpha, so Info.WithAlpha(128) is Info with an alpha of
    /// 128.
    /// </summary>
    public static Color WithAlpha(this Color color, int alpha)
    {
        return Color.FromArgb(alpha, color.R, color.G, color.B);
    }
}
