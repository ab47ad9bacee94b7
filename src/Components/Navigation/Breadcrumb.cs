namespace Pelravel.Web.Morema.Client.Components.Navigation;

/// <summary>
/// One step of the breadcrumb trail: the text shown and the address it leads to.
/// </summary>
public record Breadcrumb(string Name, string Url);
