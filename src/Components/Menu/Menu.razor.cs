/*
 * Builds the navigation menu component and drives it. On initialization it awaits the cascading
 * authentication state and derives the user info. It then builds a dictionary from a localized
 * section title to that section's links, each resolved against the app's base URI, and loads a
 * logo source from configuration. After the first render that has the dictionary, it calls the
 * JavaScript "initialize" function and selects the resource section, which raises OnMenuChange
 * with that section's items.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Pelravel.Web.Morema.Client.Extensions;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Configuration;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Settings;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Models;
using Pelravel.Web.Morema.Shared.Extensions;
using Pelravel.Web.Morema.Shared.Models;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace Pelravel.Web.Morema.Client.Components.Menu
{
    public partial class Menu
    {
        /// <summary>
        /// Keyed by localized section titles, so lookups must use the same Locale text used to
        /// build it; an unknown key makes UpdateSubmenuItems throw KeyNotFoundException.
        /// </summary>
        private Dictionary<String, List<MenuItem>>? MenuItems = null;
        private List<MenuItem>? CurrentSubMenuItems { get; set; } = null;
        private bool sidebarState = false;
        /// <summary>
        /// Set once the JavaScript initialization and first section selection have run, so later
        /// renders skip them.
        /// </summary>
        private bool menuShown = false;

        private String? LogoSrc { get; set; } = null;

        public ClaimsPrincipal? AuthenticatedUser { get; set; }

        [Parameter]
        public EventCallback<List<MenuItem>> OnMenuChange { get; set; }

        private UserInfo? User { get; set; }

        [Inject]
        private IAnonymousConfigurationService ConfigurationService { get; set; }

        [Inject]
        private IDynamicUserSettings<BookingSettings> BookingSettings { get; set; }

        [CascadingParameter]
        private Task<AuthenticationState>? AuthenticationState { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private ILocalizationService Locale { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The first render may come before OnInitializedAsync has built MenuItems (the
            // authentication state still loading), so this waits for the first render with them.
            if (!menuShown && MenuItems is not null)
            {
                menuShown = true;
                var startingDash = Locale["menu.items.resource.text"];
                await JSRuntime.InvokeVoidAsync("initialize", []);
                await UpdateSubmenuItems(startingDash, true);
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // The null-forgiving operator assumes a cascading authentication state is supplied;
            // awaiting a null task would throw.
            var authState = await AuthenticationState!;
            AuthenticatedUser = authState.User;

            User = AuthenticatedUser.ToUserInfo();

            Uri baseUri = new Uri(NavigationManager.BaseUri);
            var resource = Locale["menu.items.resource.text"];
            MenuItems = new Dictionary<string, List<MenuItem>>()
            {
                {
                    resource, new List<MenuItem>()
                    {
                        new MenuItem("menu.items.resource.subitems.map.text", Locale["menu.items.resource.subitems.map.text"], new Uri(baseUri,"/map"), "<i class=\"fa-regular fa-map-location-dot\"></i>"),
                        new MenuItem("menu.items.resource.subitems.myresources.text", Locale["menu.items.resource.subitems.myresources.text"], new Uri(baseUri, "/resources"), "<i class=\"fa-regular fa-car\"></i>"),
                    }
                },
            };

            // Must be set before UpdateSubmenuItems runs, since that method returns early while
            // this is null.
            CurrentSubMenuItems = MenuItems[Locale["menu.items.resource.text"]];


            var logoSrc = await ConfigurationService.GetCategory("identification", "morema.web.logo");
            // Takes the value of the category's first entry; a null category or a null value
            // leaves an empty string.
            LogoSrc = logoSrc?.FirstOrDefault().Value?.ToString() ?? string.Empty;
        }

        private void OpenUsermenu()
        {
            sidebarState = !sidebarState;
        }

        private async Task UpdateSubmenuItems(string menuKey, bool firstRender, string? elementId = null)
        {
            // Does nothing until OnInitializedAsync has built both collections.
            if (CurrentSubMenuItems is null || MenuItems is null) return;

            CurrentSubMenuItems = MenuItems[menuKey];
            // The parent receives the newly selected section's list itself.
            await OnMenuChange.InvokeAsync(CurrentSubMenuItems);


            if (elementId is not null)
                await JSRuntime.InvokeVoidAsync("indicator", elementId);


            // The first selection keeps the current page; later ones navigate to the section's map
            // item, or to "/map" when the section has none.
            if (!firstRender)
                NavigationManager.NavigateTo(CurrentSubMenuItems.Find(x => x.Name == "menu.items.resource.subitems.map.text")?.RelativeLink.ToString() ?? "/map");
        }

        private void Logout()
        {
            // Uses the WebAssembly authentication helper, which navigates to the logout path with
            // sign-out state attached.
            NavigationManager.NavigateToLogout("authentication/logout");
        }
    }
}
