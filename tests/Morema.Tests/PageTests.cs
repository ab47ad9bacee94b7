/*
 * Exercises client pages and components in bUnit against a fake API: each test's AddClient lambda
 * maps a request, written as verb and path, to a canned body, and a null answer makes that request
 * fail. A test renders a component or drives its public methods through InvokeAsync. It then
 * checks markup, component state, JS interop calls or the requests recorded in Calls. Background
 * work such as pin paging, timed refreshes and the sign-in hand-off is awaited with
 * Client.Eventually or WaitForAssertion rather than fixed delays.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using System.Globalization;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Pelravel.Web.Morema.Client.Components.Button;
using Pelravel.Web.Morema.Client.Components.Map;
using Pelravel.Web.Morema.Client.Components.Menu;
using Pelravel.Web.Morema.Shared.Models;
using Pelravel.Web.Morema.Client.Components.Map.MapSettings;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Client.Views.Layout;
using Pelravel.Web.Morema.Client.Views.Pages.Resources;
using Xunit;
using MapPage = Pelravel.Web.Morema.Client.Views.Pages.Resources.Map;

namespace Morema.Tests;

public class PageTests : BunitContext
{
    [Fact]
    public async Task The_tab_named_in_the_address_is_selected_by_its_text_and_left_out_of_the_address()
    {
        var id = Guid.NewGuid();
        // The page asks for the resource and its model by this id. The catch-all gives every other
        // localization bundle an empty set, and any other request gets null.
        this.AddClient(r => r switch
        {
            _ when r == $"GET /api/resources/{id}" => """{"resourceName":"Lift 3","tabs":[{"name":"general"},{"name":"details"},{"name":"service"}]}""",
            // Not a vehicle: only the server tabs, which register at their first draw.
            _ when r == $"GET /api/resources/{id}/model" => "building",
            "GET /api/configuration/localization/da-dk/morema.web" => """{"morema.web.general":"Generelt","morema.web.details":"Detaljer","morema.web.service":"Service"}""",
            _ when r.StartsWith("GET /api/configuration/localization/") => "{}",
            _ => null
        });
        // Loads the Danish texts before rendering, so each tab label resolves from a prefixed key
        // above, e.g. morema.web.details to Detaljer.
        await this.Get<ILocalizationService>().UpdateAsync("da-dk");
        var navigation = this.Get<NavigationManager>();
        // Puts the tab segment into the address first, so the last assertion can show the page
        // removing it.
        navigation.NavigateTo($"/resources/{id}/details");

        var page = Render<Resource>(p => p.Add(x => x.ResourceId, id).Add(x => x.Tab, "details"));

        // Waits because the tabs appear only after the resource request has been answered.
        page.WaitForAssertion(() => Assert.Equal("Detaljer", page.Find(".nav-link.active").TextContent));
        // The labels keep the order of the server's tab list.
        Assert.Equal(["Generelt", "Detaljer", "Service"], page.FindAll(".nav-link").Select(x => x.TextContent));
        // The address has lost /details while Detaljer stays the active tab.
        Assert.Equal($"http://localhost/resources/{id}", navigation.Uri);
    }

    [Fact]
    public async Task A_municipality_is_fetched_once_until_it_is_removed_from_the_active_filters()
    {
        const string border = "GET https://api.dataforsyningen.dk/kommuner?navn=Aarhus&format=geojson";
        // While true, the lambda answers null, so the border fetch fails.
        var down = true;
        var api = this.AddClient(r => r == border && !down ? """{"type":"FeatureCollection","features":[]}""" : null);
        // Each OnLayerAdded event is kept whole, including the live filter list, which is edited
        // further down.
        var added = new List<(List<string> Filters, string Json, string? Name)>();
        var filters = Render<MapFilters>(p => p.Add(x => x.OnLayerAdded, e => added.Add(e)));

        // A failed fetch leaves the municipality to be picked again.
        await Assert.ThrowsAsync<HttpRequestException>(() => filters.InvokeAsync(() => filters.Instance.AddLayer("Aarhus")));
        // From here the border request succeeds. The failed attempt raised no event, so added is
        // still empty.
        down = false;
        await filters.InvokeAsync(() => filters.Instance.AddLayer("Aarhus"));
        // A repeat while Aarhus is still active fetches nothing and raises no event.
        await filters.InvokeAsync(() => filters.Instance.AddLayer("Aarhus"));
        Assert.Equal(("""{"type":"FeatureCollection","features":[]}""", "Aarhus"), (added.Single().Json, added.Single().Name));

        // ActiveFilterItem removes a filter from the list it was given.
        added[0].Filters.Remove("Aarhus");
        // Once the name is gone from the list, the municipality is fetched and added again.
        await filters.InvokeAsync(() => filters.Instance.AddLayer("Aarhus"));
        Assert.Equal(2, added.Count);
        // Three requests: the failed one, the first success and the one after removal. The
        // duplicate call made none.
        Assert.Equal(3, api.Calls.Count(c => c.Request == border));
    }

    [Fact]
    public async Task Pins_are_loaded_page_by_page_leaving_out_resources_without_a_position()
    {
        // Builds one resource's JSON with a fresh id and the given GeoJSON position.
        static string Pin(int n, string position) => $$"""{"id":"{{Guid.NewGuid()}}","name":"Bil {{n}}","position":{{position}}}""";
        var at = """{"type":"Point","coordinates":[10.2,56.1]}""";
        // Pages 0 and 1 carry two pins and one pin of the 150 announced, and any other page
        // answers empty. Pin 2 has an empty coordinate array.
        var api = this.AddClient(r => r switch
        {
            "GET /api/resources/with-positions?page=0&pageSize=100" => $$"""{"items":[{{Pin(1, at)}},{{Pin(2, """{"type":"Point","coordinates":[]}""")}}],"currentPage":0,"pageSize":100,"totalItems":150}""",
            "GET /api/resources/with-positions?page=1&pageSize=100" => $$"""{"items":[{{Pin(3, at)}}],"currentPage":1,"pageSize":100,"totalItems":150}""",
            _ when r.StartsWith("GET /api/resources/with-positions") => """{"items":[],"currentPage":2,"pageSize":100,"totalItems":150}""",
            "GET /media/car-pin-hover.svg" => "<svg/>",
            _ when r.StartsWith("GET /fonts/") => Array.Empty<byte>(),
            _ => null
        });

        var map = Render<MapPage>();

        // Paging runs in the background, so the test waits for three with-positions requests
        // before reading the layer.
        await Client.Eventually(() => Assert.Equal(3, api.Calls.Count(c => c.Request.StartsWith("GET /api/resources/with-positions"))));
        var pins = map.FindComponent<BaseMap>().Instance.MapControl.Map.Layers.OfType<CustomPointLayer>().Single();
        // Pin 2, which has no coordinates, is left out. Sorting keeps the check independent of
        // load order.
        Assert.Equal(["Bil 1", "Bil 3"], pins.Features.Values.Select(x => x.ResourcePositionResponse.Name).Order());
    }

    [Fact]
    public async Task A_failed_timed_refresh_of_the_pins_is_tried_again_at_the_next_tick()
    {
        var refreshes = 0;
        // Only the first with-positions request succeeds, and every later one gets null and fails.
        // Interlocked is used because System.Timers.Timer raises its ticks on thread-pool threads.
        this.AddClient(r => r.StartsWith("GET /api/resources/with-positions")
            ? Interlocked.Increment(ref refreshes) == 1 ? """{"items":[],"currentPage":0,"pageSize":100,"totalItems":0}""" : null
            : r.StartsWith("GET /fonts/") ? Array.Empty<byte>() : null);
        var map = Render<MapPage>().FindComponent<Pelravel.Web.Morema.Client.Components.Map.Map>().Instance;
        // The Map component's private _timer field is read by reflection.
        var field = typeof(Pelravel.Web.Morema.Client.Components.Map.Map).GetField("_timer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;
        // The test waits until the timer exists before shortening it.
        await Client.Eventually(() => Assert.NotNull(field.GetValue(map)));

        // The refresh runs every 30 s; a shorter interval brings the failing ticks now.
        ((System.Timers.Timer)field.GetValue(map)!).Interval = 20;

        // Four or more requests mean the refresh kept running after its ticks failed.
        await Client.Eventually(() => Assert.True(refreshes >= 4));
        map.Dispose();
    }

    [Fact]
    public async Task A_second_marker_shows_the_skeleton_until_its_details_arrive()
    {
        var first = Guid.NewGuid();
        // Requests under the first id's POST path answer one make and model, and every other
        // request answers a second pair.
        this.AddClient(r => r.StartsWith($"POST /api/resources/{first}/") ? """{"make":"Toyota","model":"Yaris"}""" : """{"make":"Ford","model":"Focus"}""");
        var panel = Render<ResourceMarkerInfo>();
        panel.Instance.PositionResponse = new() { Id = first };
        // The first popup completes and shows the first resource's details.
        await panel.InvokeAsync(panel.Instance.InitializePopup);
        Assert.Contains("Toyota Yaris", panel.Markup);

        // showCanvas is set up without a result, so the next InitializePopup waits on it.
        var show = JSInterop.SetupVoid("showCanvas");
        panel.Instance.PositionResponse = new() { Id = Guid.NewGuid() };
        // Not awaited, because the call stays pending at showCanvas.
        var opening = panel.InvokeAsync(panel.Instance.InitializePopup);

        // While it waits, the first marker's details are gone, so the skeleton is showing.
        Assert.DoesNotContain("Toyota Yaris", panel.Markup);
        // Completing showCanvas lets the second load finish with the second details.
        show.SetVoidResult();
        await opening;
        Assert.Contains("Ford Focus", panel.Markup);
    }

    [Fact]
    public async Task The_menu_hands_on_its_submenu_once_the_signed_in_user_is_known()
    {
        this.AddClient(r => r.StartsWith("GET /api/configuration/categories/") ? """{"morema.web.logo":"media/logo.svg"}""" : null);
        // CultureSelector is replaced by a stub so that its own dependencies stay out of the test.
        ComponentFactories.AddStub<CultureSelector>();
        // The authentication state stays pending until SetResult, so the menu first renders with
        // no user known.
        var user = new TaskCompletionSource<AuthenticationState>();
        List<MenuItem>? submenu = null;
        Render<CascadingValue<Task<AuthenticationState>>>(p => p.Add(x => x.Value, user.Task)
            .AddChildContent<Menu>(m => m.Add(x => x.OnMenuChange, items => submenu = items)));

        // An identity with an authentication type counts as authenticated.
        user.SetResult(new(new ClaimsPrincipal(new ClaimsIdentity([new Claim("name", "Ann Berg")], "test"))));

        // The submenu handed to OnMenuChange links to the map and resources pages, in that order.
        await Client.Eventually(() => Assert.Equal(["/map", "/resources"], submenu?.Select(x => x.RelativeLink.AbsolutePath)));
        // VerifyInvoke also requires that initialize was called exactly once.
        JSInterop.VerifyInvoke("initialize");
    }

    [Fact]
    public void A_button_is_disabled_by_its_parent()
    {
        this.AddClient();

        var button = Render<MoremaButton>(p => p.Add(x => x.Disabled, true).Add(x => x.Id, "save").Add(x => x.EventId, "save"));

        // The disabled attribute follows the Disabled parameter set by the parent.
        Assert.True(button.Find("button#save").HasAttribute("disabled"));
    }

    /// <summary>
    /// One run has a saved Danish language, and the other has none and falls back to en-gb.
    /// </summary>
    [Theory]
    [InlineData("da-DK", "da-dk")]
    [InlineData("", "en-gb")] // no language saved
    public async Task The_users_language_picks_the_texts_and_the_culture_once(string saved, string culture)
    {
        var api = this.AddClient(r => r.StartsWith($"GET /api/configuration/localization/{culture}/") ? "{}" : null);
        // Saved holds the stored UserSettings JSON.
        api.Saved["UserSettings"] = $$"""{"selectedLanguage":"{{saved}}"}""";
        JSInterop.Setup<string>("blazorCulture.get").SetResult(culture);
        // LayoutLogic is built directly, with a null logger and the context's services, instead of
        // being rendered.
        var layout = new LayoutLogic(Microsoft.Extensions.Logging.Abstractions.NullLogger<LayoutLogic>.Instance, Services);

        // Initialize runs twice and must report true both times.
        Assert.True(await layout.Initialize() && await layout.Initialize());

        // blazorCulture.set ran exactly once, with the lowercase culture name.
        Assert.Equal(culture, JSInterop.VerifyInvoke("blazorCulture.set").Arguments[0]);
        Assert.Equal(CultureInfo.GetCultureInfo(culture), CultureInfo.DefaultThreadCurrentUICulture);
        // Three localization requests in all, so the second Initialize loaded no texts again.
        Assert.Equal(3, api.Calls.Count(c => c.Request.StartsWith($"GET /api/configuration/localization/{culture}/")));
        // Clears the process-wide cultures so later tests start from the default.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
    }
}
