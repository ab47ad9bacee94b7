namespace Pelravel.Web.Morema.Shared.Models;

/// <summary>
/// A menu entry: its key name, shown text, link and icon markup.
/// </summary>
public record MenuItem(string Name, string Text, Uri RelativeLink, string Icon);
