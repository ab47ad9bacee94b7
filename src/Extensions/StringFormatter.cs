/*
 * Makes an HTML-friendly token: spaces and tabs become hyphens, the text is lowercased, and null
 * gives an empty string.
 */
namespace Pelravel.Web.Morema.Client.Extensions;

public static class StringFormatter
{
    public static string FormatForHTML(this string? value)
    {
        return value?.Replace(" ", "-").Replace("\t", "-").ToLowerInvariant() ?? string.Empty;
    }
}
