/*
 * Displays the submenu items its parent passes in; the item list is required both by the compiler
 * and by the Razor editor.
 */
using Microsoft.AspNetCore.Components;
using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Web.Morema.Client.Components.Menu
{
    public partial class SubMenu
    {
        [Parameter, EditorRequired]
        public required List<MenuItem> SubMenuItems { get; set; } = new List<MenuItem>();

        protected override Task OnParametersSetAsync()
        {
            ShouldRender();
            return base.OnParametersSetAsync();
        }
    }
}
