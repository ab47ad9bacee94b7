using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.Playwright;
using static Microsoft.Playwright.Assertions;

namespace Morema.E2E;

/// <summary>The resource grid, a resource's page and the booking calendar.</summary>
[Collection("app")]
public class ResourceTests(App app)
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this is the console count at that test's
    /// start, and ErrorsSince ignores every line logged before it.
    /// </summary>
    private readonly int _mark = app.Console.Count;
    private const string Passat = "a5e7b292-429b-454e-b731-cd4066ef1ebf";

    [Fact]
    public async Task GridSearchesSortsSavesColumnsAndPageSizeExportsAndOpensResources()
    {
        var page = await app.Open("/resources");
        var grid = page.Locator(".sf-grid");
        var rows = grid.Locator("tbody tr");
        await Expect(rows).ToHaveCountAsync(8);

        var search = grid.Locator("input[type=search]");
        await search.FillAsync("toyota");
        await search.PressAsync("Enter");
        await Expect(rows).ToHaveCountAsync(1);
        await Expect(rows).ToContainTextAsync("CD 23 456");
        await search.FillAsync("");
        await search.PressAsync("Enter");
        await grid.Locator("th", new() { HasText = "Mærke" }).ClickAsync();
        await Expect(rows.First).ToContainTextAsync("Brenderup");

        await grid.Locator("select").SelectOptionAsync("10");
        // GetWhen polls for about five seconds at most and returns its last answer, so a page size
        // that is never saved fails this assertion with the old value.
        Assert.Equal(10, (int)(await app.GetWhen("api/configuration/settings/DatagridSettings", s => (int)s["pageSize"]! == 10))["pageSize"]!);

        await grid.Locator("[id$=_columnchooser]").ClickAsync();
        await grid.Locator("label", new() { HasText = "Fører" }).Locator("input").UncheckAsync();
        await grid.Locator("[id$=_columnchooser]").ClickAsync();
        await grid.Locator("th", new() { HasText = "Model" }).DragToAsync(grid.Locator("th", new() { HasText = "Registreringsnummer" }));
        // Dragging the Model header onto Registreringsnummer should put Model first; the poll
        // waits until the saved order starts with "model".
        var saved = await app.GetWhen("api/configuration/settings/VehicleDatagridSettings", s => s["columnsSelected"]![0]!.ToString() == "model");
        // Only the first six saved columns are compared.
        Assert.Equal(["model", "registrationNumber", "make", "department", "odometer", "lastService"], saved["columnsSelected"]!.AsArray().Select(c => c!.ToString()).Take(6));

        var csv = await page.RunAndWaitForDownloadAsync(() => grid.Locator("[id$=_csvexport]").ClickAsync());
        Assert.Contains("CD 23 456", File.ReadAllText((await csv.PathAsync())!));
        Assert.EndsWith(".xlsx", (await page.RunAndWaitForDownloadAsync(() => grid.Locator("[id$=_excelexport]").ClickAsync())).SuggestedFilename);
        Assert.EndsWith(".pdf", (await page.RunAndWaitForDownloadAsync(() => grid.Locator("[id$=_pdfexport]").ClickAsync())).SuggestedFilename);

        // The reload drops the page's own state, so the column order and the hidden Fører column
        // below can only come from the saved settings.
        await page.ReloadAsync();
        await Expect(grid.Locator("th").First).ToHaveTextAsync("Model");
        await Expect(grid.Locator("th", new() { HasText = "Fører" })).ToHaveCountAsync(0);
        // The row's button and a double click on a row both open a resource's page; the expected
        // ids are those of the first two rows.
        await rows.First.Locator("[role=button]").ClickAsync();
        await page.WaitForURLAsync($"**/resources/{Passat}");
        await page.GoBackAsync();
        await rows.Nth(1).DblClickAsync();
        await page.WaitForURLAsync("**/resources/df2109c8-21b4-4fd8-9689-2b79d7b35ab6");
        Assert.Empty(app.ErrorsSince(_mark));
    }

    [Fact]
    public async Task ResourcePageShowsTheNamedTabAndTheTripLogOfAMonth()
    {
        var page = await app.Open($"/resources/{Passat}/Detaljer");
        await Expect(page.Locator(".breadcrumb-item.active")).ToHaveTextAsync("VW Passat AB 12 345");
        await Expect(page.Locator(".nav-tabs .nav-link.active")).ToHaveTextAsync("Detaljer");
        await Expect(page.Locator("#resource-content-row")).ToContainTextAsync("Firmabil til salgsafdelingen");

        await page.Locator(".nav-tabs .nav-link", new() { HasText = "Kørebog" }).ClickAsync();
        var trips = page.Locator(".sf-grid tbody tr:has(.sf-icon)");
        // UTC is used here and in Trips, so the month on screen and the queried range come from
        // the same clock.
        var now = DateTime.UtcNow;
        await Expect(trips).ToHaveCountAsync(await Trips(now.Month));

        // This picks a month other than the current one: the previous month, or February when it
        // is January. In March this gives 2.
        var month = now.Month == 1 ? 2 : now.Month - 1;
        // The month name is looked up in the culture the client reports, so the check holds
        // whichever culture the app uses.
        var culture = await page.EvaluateAsync<string>("blazorCulture.get()");
        var monthName = CultureInfo.GetCultureInfo(culture).DateTimeFormat.GetMonthName(now.Month);
        await Expect(page.Locator(".filter-container button.form-select")).ToContainTextAsync(monthName);
        await page.ClickAsync(".filter-container button.form-select");
        // The dropdown lists the months in order, so month 2 is item Nth(1).
        await page.Locator(".filter-container .dropdown-item").Nth(month - 1).ClickAsync();
        await Expect(trips).ToHaveCountAsync(await Trips(month));
        Assert.Empty(app.ErrorsSince(_mark));
    }

    // The Passat's trips in a month of this year, as the stand-in server holds them.
    private async Task<int> Trips(int month)
    {
        // For month 3 the range runs from 1 March 00:00 UTC to one tick before 1 April, in the
        // current year.
        var start = new DateTime(DateTime.UtcNow.Year, month, 1, 0, 0, 0, DateTimeKind.Utc);
        // The test compares this total with the rows on screen, so one page of the grid must hold
        // all of the month's trips.
        return (int)(await app.Get($"api/triplog?resourceId={Passat}&startUtc={start:O}&endUtc={start.AddMonths(1).AddTicks(-1):O}"))["totalItems"]!;
    }

    [Fact]
    public async Task BookingShowsTheCalendarInEachView()
    {
        var page = await app.Open("/booking");
        var views = page.Locator(".btn-group button");
        await Expect(views).ToHaveCountAsync(6);
        await views.Nth(3).ClickAsync();
        var today = page.Locator(".d-grid .text-primary");
        // After the fourth view button is clicked, only today's day cell carries text-primary. The
        // day is taken from the test machine's local date. After '›' moves to the next period, no
        // cell is marked.
        await Expect(today).ToHaveTextAsync(DateTime.Today.Day.ToString());
        await page.ClickAsync("button:text('›')");
        await Expect(today).ToHaveCountAsync(0);
        Assert.Empty(app.ErrorsSince(_mark));
    }
}
