// Stand-in for the AutoInterface source generator's attribute (AutoInterfaceAttributes): the
// attribute only; it generates nothing, the client's interfaces are written out.
namespace AutoInterfaceAttributes;

/// <summary>
/// Marks a class whose interface is kept in step with it.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class AutoInterfaceAttribute : Attribute
{
    /// <summary>
    /// Types the interface also derives from.
    /// </summary>
    public Type[] Inheritance { get; set; } = [];
}
