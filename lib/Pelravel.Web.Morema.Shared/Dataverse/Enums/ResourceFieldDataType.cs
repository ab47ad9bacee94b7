namespace Pelravel.Common.Dataverse.Enums;

/// <summary>
/// Data type of a resource field; it picks the grid cell that shows the field.
/// </summary>
public enum ResourceFieldDataType
{
    Text,
    Int,
    Float,
    Boolean,
    DateTime
}
