namespace Pelravel.Web.Morema.Shared.Models;

/// <summary>
/// One page of a paged API result.
/// </summary>
public class Page<T>
{
    public List<T> Items { get; set; } = [];
    public int CurrentPage { get; set; }
    public int PageSize { get; set; }
    public int TotalItems { get; set; }
}
