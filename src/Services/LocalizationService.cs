/*
 * Loads localized strings for a culture from the authenticated configuration service. It serves
 * them both as an IStringLocalizer-style lookup and as Syncfusion component texts. UpdateAsync
 * fetches three key groups, strips their prefixes and replaces the static collections that every
 * instance shares. Until it has run, lookups fall back to returning the key itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using AutoInterfaceAttributes;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Configuration;
using System.Resources;
using Syncfusion.Blazor;

namespace Pelravel.Web.Morema.Client.Services
{
    [AutoInterface]
    public class LocalizationService : ILocalizationService, ISyncfusionStringLocalizer
    {
        private readonly IAuthenticatedConfigurationService _configurationService;
        private readonly ILogger<LocalizationService> _logger;

        /// <summary>
        /// Static, so strings loaded through one instance are seen by all instances.
        /// </summary>
        private static List<LocalizedString> _localizedStrings = new();
        private static Dictionary<string, string> _syncfusionStrings = new();
      

        public LocalizationService(
            IAuthenticatedConfigurationService configurationService,
            ILogger<LocalizationService> logger)
        {
            _logger = logger;
            _configurationService = configurationService;
            
        }

        public LocalizedString this[string name] => GetString(name);

        /// <summary>
        /// The text with the arguments put into its placeholders.
        /// </summary>
        public LocalizedString this[string name, params object[] arguments]
        {
            get
            {
                var text = GetString(name);
                // When the name is not found, the name itself becomes the format string, so
                // arguments are inserted only if it happens to contain placeholders.
                return new(name, string.Format(text.Value, arguments), text.ResourceNotFound);
            }
        }

        /// <summary>
        /// Returns the whole list whatever includeParentCultures is.
        /// </summary>
        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) => _localizedStrings;


        public ResourceManager ResourceManager => throw new System.NotSupportedException();

        public string GetText(string key)
        {
            // An unknown key returns the key itself, never null.
            return _syncfusionStrings.TryGetValue(key, out var value) ? value : key;
        }

        public async Task UpdateAsync(string culture)
        {

            try
            {

                var localizationData = await _configurationService.GetUserLocalization(culture, "morema.web");
                // Each key keeps the text after the prefix, so "morema.web.Save" becomes "Save",
                // and a null value falls back to the full key. A key without the prefix makes the
                // [1] index throw; the catch logs it and _localizedStrings keeps its old list.
                _localizedStrings = localizationData.Select(x =>
                {
                    return new LocalizedString(x.Key.Split("morema.web.")[1], x.Value?.ToString() ?? x.Key);
                }).ToList();

                var sharedLocalizationData = await _configurationService.GetUserLocalization(culture, "morema.shared");

                // Shared strings are appended after the web strings. GetString's Find returns the
                // first match, so a web string wins over a shared one with the same name.
                _localizedStrings.AddRange(
                    sharedLocalizationData.Select(x =>
                    {
                        return new LocalizedString(x.Key.Split("morema.shared.")[1], x.Value?.ToString() ?? x.Key);
                    }).ToList());


                var syncfusionLocalizationData =
                    await _configurationService.GetUserLocalization(culture, "syncfusion.blazor");

                // Filled locally and swapped in only after every entry is read, so a failure keeps
                // the previous Syncfusion texts. A repeated key keeps its last value, and null
                // values become empty strings.
                Dictionary<string, string> syncfusionStrings = new();

                foreach (KeyValuePair<string, dynamic> x in syncfusionLocalizationData)
                {
                    var value = x.Key.Replace("syncfusion.blazor.", "");
                    var actualValue = x.Value?.ToString() == null
                        ? (string.Empty)
                        : x.Value?.ToString() ?? string.Empty;

                    syncfusionStrings[value] = actualValue;
                }

                _syncfusionStrings = syncfusionStrings;
            }
            catch (Exception e)
            {
                // If a later fetch fails after the web strings were assigned, the list holds only
                // web strings until the next successful update.
                _logger.LogError(e, "Error occurred while fetching user's localization data. Following error: {e}",
                    e.Message);
                
            }
        }

        /// <summary>
        /// Linear, case-sensitive search by exact name; a miss returns the name as its own text.
        /// </summary>
        private LocalizedString GetString(string name) =>
            _localizedStrings.Find(x => x.Name == name) ?? new LocalizedString(name, name);

        
    }
}
