/*
 * Lays out the map page shell: a top menu, then a row holding a shadowed submenu panel and a body
 * panel that shows the page content. When the menu raises OnMenuChange, the chosen items are
 * stored here and passed down to SubMenu. The menu and the submenu are therefore linked only
 * through this component's state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Pelravel.Web.Morema.Shared.Models;
using System;
using System.Collections.Generic;

namespace Pelravel.Web.Morema.Client.Views.Layout.Shells;

public class MapShell : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Replaced as a whole on each menu change; it starts empty, so SubMenu first renders with no
    /// items.
    /// </summary>
    public List<MenuItem> CurrentSubmenuItems { get; set; } = new List<MenuItem>();


    private void UpdateSubmenu(List<MenuItem> menuItems)
    {
        CurrentSubmenuItems = menuItems;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Sequence numbers are fixed and rise in source order so the renderer can diff frames. The
        // repeated scope attribute lets the component's isolated CSS match each element.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "id", "base-container");
        __builder.AddAttribute(2, "class", "d-flex flex-column base-container");
        __builder.AddAttribute(3, "b-r6o5k3ne2w");
        __builder.OpenComponent<global::Pelravel.Web.Morema.Client.Components.Menu.Menu>(4);
        // The callback is created with this component as receiver, so Blazor re-renders the shell
        // after UpdateSubmenu and the new items reach SubMenu.
        __builder.AddComponentParameter(5, "OnMenuChange", EventCallback.Factory.Create<List<MenuItem>>(this, UpdateSubmenu));
        __builder.CloseComponent();
        __builder.AddMarkupContent(6, "\n\n    ");
        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "id", "content-container");
        __builder.AddAttribute(9, "class", "flex-fill  d-flex flex-nowrap content-container justify-content-between");
        __builder.AddAttribute(10, "b-r6o5k3ne2w");
        __builder.OpenElement(11, "div");
        __builder.AddAttribute(12, "id", "submenu-container");
        __builder.AddAttribute(13, "class", "shadow submenu-container");
        __builder.AddAttribute(14, "b-r6o5k3ne2w");
        __builder.OpenComponent<global::Pelravel.Web.Morema.Client.Components.Menu.SubMenu>(15);
        __builder.AddComponentParameter(16, "SubMenuItems", CurrentSubmenuItems);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(17, "\n\n        ");
        __builder.OpenElement(18, "div");
        __builder.AddAttribute(19, "id", "body-container");
        __builder.AddAttribute(20, "class", "w-100  shadow body-container");
        __builder.AddAttribute(21, "b-r6o5k3ne2w");
        // A null ChildContent renders nothing inside the body panel.
        __builder.AddContent(22, ChildContent);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
