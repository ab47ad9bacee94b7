/*
 * Page frame for the main layout: a top menu above a row that holds a submenu panel and the page
 * content. The menu reports the chosen entry's sub-items through OnMenuChange. UpdateSubmenu
 * stores them and the shell re-renders, passing the new list to SubMenu.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelravel.Web.Morema.Shared.Models;
using System.Collections.Generic;

namespace Pelravel.Web.Morema.Client.Views.Layout.Shells
{
    public class BaseShell : ComponentBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Starts empty, so SubMenu receives an empty list until the menu first raises
        /// OnMenuChange.
        /// </summary>
        public List<MenuItem> CurrentSubmenuItems { get; set; } = [];

        private void UpdateSubmenu(List<MenuItem> menuItems) => CurrentSubmenuItems = menuItems;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "base-container");
            builder.AddAttribute(2, "class", "d-flex flex-column base-container");
            builder.AddAttribute(3, "b-7hiccyhz62");

            builder.OpenComponent<Components.Menu.Menu>(4);
            // An EventCallback built with this shell as its receiver makes Blazor re-render the
            // shell after UpdateSubmenu runs, which is how the new items reach SubMenu.
            builder.AddComponentParameter(5, "OnMenuChange", EventCallback.Factory.Create<List<MenuItem>>(this, UpdateSubmenu));
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\n\n    ");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "id", "content-container");
            builder.AddAttribute(9, "class", " d-flex flex-nowrap content-container justify-content-between");
            builder.AddAttribute(10, "b-7hiccyhz62");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "id", "submenu-container");
            builder.AddAttribute(13, "class", "shadow submenu-container");
            builder.AddAttribute(14, "b-7hiccyhz62");
            builder.OpenComponent<Components.Menu.SubMenu>(15);
            builder.AddComponentParameter(16, "SubMenuItems", CurrentSubmenuItems);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(17, "\n\n        ");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "id", "body-container");
            builder.AddAttribute(20, "class", "flex-grow-1 body-container");
            builder.AddAttribute(21, "b-7hiccyhz62");
            // The page content handed in by the layout goes into the body container, beside the
            // submenu panel.
            builder.AddContent(22, ChildContent);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
