using Pelravel.Common.Dataverse.Enums;

namespace Pelravel.Common.Dataverse.Models.Resources;

/// <summary>
/// The definition of a kind of resource: tabs of categories of entries, each naming a field.
/// </summary>
public class ResourceModel
{
    public Guid? Id { get; set; }
    public string? Name { get; set; }
    public List<ResourceModelTab>? Tabs { get; set; }
}

public class ResourceModelTab
{
    public string? Name { get; set; }
    public List<ResourceModelCategory>? Categories { get; set; }
}

public class ResourceModelCategory
{
    public string? Name { get; set; }
    public List<ResourceModelEntry>? Entries { get; set; }
}

public class ResourceModelEntry
{
    public ResourceFieldModel? FieldModel { get; set; }
}

/// <summary>
/// A field of a resource; Name is its key in the resource rows.
/// </summary>
public class ResourceFieldModel
{
    public string? Name { get; set; }
    public ResourceFieldDataType? DataType { get; set; }
}
