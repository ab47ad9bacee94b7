namespace Pelravel.Web.Morema.Shared.Models;

/// <summary>
/// Text styles of MoremaText.
/// </summary>
public enum TextType
{
    Default,
    Bold,
    Italic
}
