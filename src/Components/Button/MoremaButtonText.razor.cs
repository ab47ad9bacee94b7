/*
 * Component whose code-behind only accepts a child content fragment.
 */
using Microsoft.AspNetCore.Components;

namespace Pelravel.Web.Morema.Client.Components.Button
{
    public partial class MoremaButtonText : ComponentBase
    {
        [Parameter] public RenderFragment? ChildContent { get; set; }
    }
}
