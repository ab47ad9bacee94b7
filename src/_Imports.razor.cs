using Microsoft.AspNetCore.Components;

namespace Pelravel.Web.Morema.Client;

/// <summary>
/// Contains the using directives for all the Razor files in the project.
/// </summary>
public partial class _Imports : ComponentBase
{
}
