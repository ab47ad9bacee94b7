namespace Pelravel.Web.Morema.Shared.Models;

/// <summary>
/// A resource as shown on its page: its name and tabs of categories of entries.
/// </summary>
public class ResourceView
{
    public string ResourceName { get; set; } = string.Empty;
    public List<ResourceTabResponse> Tabs { get; set; } = [];
}

public class ResourceTabResponse
{
    public string Name { get; set; } = string.Empty;
    public List<ResourceCategoryResponse>? Categories { get; set; }
}

public class ResourceCategoryResponse
{
    public string Name { get; set; } = string.Empty;
    public List<ResourceEntryResponse> Entries { get; set; } = [];
}

/// <summary>
/// One field of a resource; both name and value are localization keys.
/// </summary>
public class ResourceEntryResponse
{
    public string Name { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
