/*
 * End-to-end browser tests of the signed-in session, run through the shared `app` fixture of the
 * "app" collection with Playwright. Each test opens a page with `app.Open` and works the user
 * menu, the locale selector or the primary menu. It then checks the page, the address, a setting
 * read back over the API, or lines the app wrote to the browser console. Console checks use
 * `_mark`, so output from earlier tests can neither satisfy nor fail them. The culture test writes
 * the saved language back in a `finally` block, so later tests still start in da-DK.
 */
using System.Text.Json.Nodes;
using Microsoft.Playwright;
using static Microsoft.Playwright.Assertions;

namespace Morema.E2E;

/// <summary>Sign-in, start, culture, menu and telemetry.</summary>
[Collection("app")]
public class SessionTests(App app)
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so this console count is taken fresh before
    /// every test; `WaitForLog` and `ErrorsSince` are given it as their starting point.
    /// </summary>
    private readonly int _mark = app.Console.Count;
    /// <summary>
    /// Clicking this item opens the sidebar, which holds sign-out, the locale selector and the
    /// user's full name.
    /// </summary>
    private const string UserMenu = "#primary-menu #navbar-primary-item-usermenu";

    [Fact]
    public async Task SignOutShowsTheSignInPageAndSignsInAgain()
    {
        var page = await app.Open("/resources");
        await page.ClickAsync(UserMenu);
        await page.ClickAsync("#sidebar-content-signout-text");
        // After sign-out this button signs in again, and the app is expected to land on /map.
        await page.ClickAsync("#sign-in");
        await page.WaitForURLAsync("**/map");
        // The initials show that the same user is signed in again.
        await Expect(page.Locator(App.Initials)).ToHaveTextAsync("TB");
        // Sign-out is expected to log that the telemetry user context was cleared, and the new
        // sign-in to log it set again with the user's id.
        await app.WaitForLog(_mark, "Telemetry user context cleared");
        await app.WaitForLog(_mark, "Telemetry user context set: user 0c8e4b2a-9f13-4d6e-b7a5-31e2c4d8f690");
    }

    [Fact]
    public async Task StartGoesToTheMapInTheUsersCultureAndTexts()
    {
        var page = await app.Open("/");
        Assert.EndsWith("/map", page.Url);
        await Expect(page.Locator("#primary-menu .primary-menu-item-text")).ToHaveTextAsync("Ressourcer");
        // The chosen culture is stored in the browser under the key BlazorCulture, in lower case.
        Assert.Equal("da-dk", await page.EvaluateAsync<string>("localStorage.getItem('BlazorCulture')"));
    }

    [Fact]
    public async Task CultureChangeIsSavedAndReloadsInIt()
    {
        var page = await app.Open("/resources");
        await page.ClickAsync(UserMenu);
        await page.ClickAsync("#locale-selector-dropdownMenuButton");
        await page.ClickAsync("#locale-selector-dropdown-item-en-GB-button");
        // The `finally` block puts the saved language back even when an assertion here fails.
        try
        {
            // The longer timeout allows for the reload into the new culture.
            await Expect(page.Locator("#primary-menu .primary-menu-item-text")).ToHaveTextAsync("Resources", new() { Timeout = 15000 });
            // The choice is also saved on the server, as `selectedLanguage` in UserSettings.
            Assert.Equal("en-GB", (await app.Get("api/configuration/settings/UserSettings"))["selectedLanguage"]!.ToString());
            await app.WaitForLog(_mark, "Telemetry event Culture Change [From=da-DK, To=en-GB]");
        }
        finally
        {
            var settings = await app.Get("api/configuration/settings/UserSettings");
            // The whole settings object is read and written back with only the language changed,
            // so its other values are kept.
            settings["selectedLanguage"] = "da-DK";
            await app.Put("UserSettings", settings);
        }
        // This runs only if the `try` body passed, because a failure there is rethrown after the
        // `finally` block.
        Assert.Empty(app.ErrorsSince(_mark));
    }

    [Fact]
    public async Task MenuShowsUserLogoSubmenuAndSidebar()
    {
        var page = await app.Open("/resources");
        // The logo's `src` is read as an absolute address built on `App.Origin`.
        Assert.Equal(App.Origin + "/media/morema-logo.svg", await page.GetAttributeAsync("#primary-menu img", "src"));
        // `href$=` matches links whose address ends with the given path.
        await Expect(page.Locator("#submenu-container a[title='Kort'][href$='/map']")).ToHaveCountAsync(1);
        await Expect(page.Locator("#submenu-container a[title='Mine ressourcer'][href$='/resources']")).ToHaveCountAsync(1);

        var sidebar = page.Locator("#sidebar-content");
        await page.ClickAsync(UserMenu);
        await Expect(sidebar).ToBeVisibleAsync();
        await Expect(page.Locator("#sidebar-content-user-fullname")).ToHaveTextAsync("Test Bruger");
        // A click at page point (300, 500) is expected to close the open sidebar.
        await page.Mouse.ClickAsync(300, 500);
        await Expect(sidebar).ToBeHiddenAsync();
        Assert.Empty(app.ErrorsSince(_mark));

        // The first primary menu item leads to the map.
        await page.ClickAsync("#primary-menu .primary-menu-item-text");
        await page.WaitForURLAsync("**/map");
    }

    [Fact]
    public async Task ButtonClickReachesTelemetry()
    {
        var page = await app.Open("/resources");
        await page.ClickAsync(UserMenu);
        await Expect(page.Locator("#sidebar-content")).ToBeVisibleAsync();
        // Opening the user menu logs a telemetry event with an empty property list.
        await app.WaitForLog(_mark, "Telemetry event UserMenuButton []");
    }
}
