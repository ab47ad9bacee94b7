using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Models;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Settings;
using Pelravel.Web.Morema.Shared.Models;
using Pelravel.Web.Morema.Shared.Options;
using System.Globalization;
using BlazorApplicationInsights.Interfaces;

namespace Pelravel.Web.Morema.Client.Components.Menu
{
    public partial class CultureSelector
    {
        #region Properties

        [Inject]
        public required ILocalizationService LocalizationService { get; set; }
        [Inject]
        private NavigationManager Navigation { get; set; }
        [Inject]
        private IJSRuntime JS { get; set; }
        [Inject]
        private IApplicationInsights AppInsights { get; set; }
        [Inject]
        private IConfiguration Configuration { get; set; }
        [Inject]
        private IDynamicUserSettings<UserSettings> DynamicUserSettings { get; set; }

        private Culture selectedCulture;
        private Culture[] supportedCultures;

        #endregion Properties

        #region Methodology

        protected override void OnInitialized()
        {
            //Read supported cultures from appsettings bound to the Cultures class
            var cs = Configuration?.GetRequiredSection(nameof(Cultures)).Get<Cultures>();

            //Initialize the selected culture for the app from the user settings.
            UserSettings userSettings = DynamicUserSettings.Value;
            string selectedCultureName = userSettings.SelectedLanguage ?? string.Empty;
            // Matches by substring, ignoring case, so the first supported culture whose name
            // contains the saved one wins; an empty or missing saved name matches the first entry,
            // and with no configuration it falls back to en-GB.
            selectedCulture = cs?.Supported.Find(
                    c => c.CultureInfo.Name.Contains(selectedCultureName, StringComparison.OrdinalIgnoreCase)
                ) ?? new(new CultureInfo("en-GB"), "flag-icon-gb", "English");

            //Just making sure we aren't assigning a reference
            supportedCultures = cs?.Supported.Select(cult =>
                    new Culture(
                        new CultureInfo(cult.CultureInfo.Name),
                        cult.CultureIcon,
                        cult.CultureDisplayName
                    )
                ).ToArray() ?? [new(new CultureInfo("en"), "flag-icon-gb", "English")];
        }

        private async Task ApplySelectedCultureAsync(Culture chosenCulture)
        {
            // The event is sent before selectedCulture is overwritten, so "From" still holds the
            // previous culture.
            await this.AppInsights.TrackEvent(new()
            {
                Name = "Culture Change",
                Properties = new()
                {
                    { "From", this.selectedCulture.CultureInfo.Name },
                    { "To", chosenCulture.CultureInfo.Name }
                }
            });

            this.selectedCulture = chosenCulture;

            // Cultures compare by name, so picking the language already in use changes nothing.
            if (!CultureInfo.CurrentCulture.Equals(this.selectedCulture.CultureInfo))
            {
                // The choice goes into the user settings before the browser culture is set, so it
                // survives the reload below.
                this.DynamicUserSettings.Value.SelectedLanguage = this.selectedCulture.CultureInfo.Name;
                //There's a race condition when a user saves settings and changes locales
                //This is a bad hack to make sure the settings are saved before changing locales
                await Task.Delay(1500);

                await this.JS.InvokeVoidAsync("blazorCulture.set", this.selectedCulture.CultureInfo.Name);

                // Translations are keyed by the lower-cased culture name, for example "en-GB"
                // becomes "en-gb".
                await this.LocalizationService.UpdateAsync(this.DynamicUserSettings.Value.SelectedLanguage.ToLowerInvariant());

                StateHasChanged();

                // A forced load restarts the app so the new culture takes effect at startup.
                this.Navigation.NavigateTo(this.Navigation.Uri, forceLoad: true);
            }
        }

        #endregion Methodology
    }
}
