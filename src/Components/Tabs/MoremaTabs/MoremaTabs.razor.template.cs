using AutoInterfaceAttributes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Pelravel.Web.Morema.Client.Components.Tabs.MoremaTabs;

/// <summary>
/// Represents a tabbed interface component that supports multiple tabs and their associated content.
/// </summary>
[AutoInterface(Inheritance = [typeof(ComponentBase)])]
public partial class MoremaTabs
{
}
