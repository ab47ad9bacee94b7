using Microsoft.Playwright;
using static Microsoft.Playwright.Assertions;

namespace Morema.E2E;

/// <summary>The map page: pins and their refresh, the resource panel, base layers, municipality filters and zoom.</summary>
[Collection("app")]
public class MapTests(App app)
{
    private readonly int _mark = app.Console.Count;

    // A pin's centre on the page, found by its label.
    private Task<float[]> Pin(IPage page, string name) => page.EvaluateAsync<float[]>("""
        name => {
            const c = [...document.querySelectorAll('svg text')].find(t => t.textContent === name).previousElementSibling;
            const r = c.ownerSVGElement.getBoundingClientRect();
            return [r.x + +c.getAttribute('cx'), r.y + +c.getAttribute('cy')];
        }
        """, name);

    // The layer and filter buttons show while the pointer is on the map's settings icon.
    private static async Task Settings(IPage page, string button)
    {
        await page.HoverAsync("#map-filter-hovericon");
        await page.ClickAsync(button);
    }

    // Picks a municipality in the filter's list, opened by the given button.
    private static async Task Filter(IPage page, string opener, string municipality)
    {
        await Settings(page, opener);
        await page.Locator("#morema-filter-dropdown-list_popup input").FillAsync(municipality);
        await page.Locator("#morema-filter-dropdown-list_popup .dropdown-item", new() { HasText = municipality }).ClickAsync();
    }

    [Fact]
    public async Task MapShowsPinsOpensTheirPanelFiltersSwitchesLayersAndZooms()
    {
        // In this window the Toyota lies inside the box of the map's settings panel, whose blank
        // parts let clicks through to the map.
        await app.Page.SetViewportSizeAsync(1200, 850);
        var page = await app.Open("/map");
        var pins = page.Locator("svg circle");
        await Expect(pins).ToHaveCountAsync((await app.Get("api/resources/with-positions?page=0&pageSize=100"))["items"]!.AsArray().Count);

        var (toyota, box) = (await Pin(page, "Toyota Corolla CD 23 456"), (await page.Locator("#map-setting-container").BoundingBoxAsync())!);
        Assert.True(toyota[0] > box.X && toyota[0] < box.X + box.Width && toyota[1] > box.Y && toyota[1] < box.Y + box.Height);
        await page.Mouse.ClickAsync(toyota[0], toyota[1]);
        await Expect(page.Locator("#offcanvasScrollingLabel")).ToHaveTextAsync("Toyota Corolla");
        await page.ClickAsync("#offcanvas-close-button");

        // Zooming in doubles the distance between two pins; out and reset bring it back.
        async Task<float> Distance() { var (a, b) = (await Pin(page, "Toyota Corolla CD 23 456"), await Pin(page, "Mercedes Sprinter IJ 56 789")); return MathF.Abs(a[0] - b[0]); }
        var start = await Distance();
        await page.ClickAsync("#map-zoom-in");
        await Task.Delay(1000);
        Assert.InRange(await Distance() / start, 1.9, 2.1);
        await page.ClickAsync("#map-zoom-out");
        await page.ClickAsync("#map-zoom-out");
        await Task.Delay(1000);
        Assert.InRange(await Distance() / start, 0.45, 0.55);
        await page.ClickAsync("#map-zoom-reset");
        await Task.Delay(1000);
        Assert.InRange(await Distance() / start, 0.95, 1.05);

        await page.RunAndWaitForRequestAsync(() => Settings(page, "#map-layers-satellite-button"), r => r.Url.Contains("virtualearth.net"));

        // A border centres the map on its municipality (the border itself is drawn as tiles, which
        // need Skia, so not here).
        var filters = page.Locator(".morema-filter-item-text");
        await Filter(page, "#map-filters-button", "Aarhus");
        await Expect(filters).ToHaveTextAsync(["Aarhus"]);
        var (aarhus, map) = (await Pin(page, "Toyota Corolla CD 23 456"), await page.Locator("[id^=mapsui-] svg").BoundingBoxAsync());
        Assert.InRange(MathF.Abs(aarhus[0] - map!.X - map.Width / 2) + MathF.Abs(aarhus[1] - map.Y - map.Height / 2), 0, 100);
        await Filter(page, "#morema-filter-dropdown-list > button", "Odense");
        await Expect(filters).ToHaveTextAsync(["Aarhus", "Odense"]);
        await page.ClickAsync("#filter-item-Aarhus-button");
        await Expect(filters).ToHaveTextAsync(["Odense"]);
        await page.ClickAsync("#filter-item-small-button");
        await Expect(filters).ToHaveCountAsync(0);

        await page.WaitForRequestAsync(r => r.Url.Contains("api/resources/with-positions?page=0"), new() { Timeout = 35000 });
        Assert.Empty(app.ErrorsSince(_mark));
        await page.SetViewportSizeAsync(1400, 900);
    }
}
