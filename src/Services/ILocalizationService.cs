/*
 * Localization contract with IStringLocalizer-style indexers and GetAllStrings, plus the
 * ResourceManager, a plain GetText lookup by key, and an async update that takes a culture name.
 */
using Microsoft.Extensions.Localization;
using System.Resources;

namespace Pelravel.Web.Morema.Client.Services
{
    public interface ILocalizationService
    {
        LocalizedString this[string name] { get; }
        LocalizedString this[string name, params object[] arguments] { get; }
        IEnumerable<LocalizedString> GetAllStrings(
            bool includeParentCultures);
        ResourceManager ResourceManager { get; }
        string GetText(string key);
        Task UpdateAsync(string culture);
    }
}
