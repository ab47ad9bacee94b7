/*
 * End-to-end tests of the dialogs on one trip in a resource's trip log tab, and of the trip's
 * export page. `OpenTrip` reads through the API the id of the first trip listed for the month so
 * far. It then opens the resource page on its "Kørebog" tab and returns that id with a locator for
 * the rows that carry icons. Each test clicks an icon in that row to open a dialog and acts in it.
 * It then polls the trip through `Trip` until the server shows the change, because saves finish
 * after the page reacts. Every test ends with no console errors since `_mark`.
 */
using System.Text.Json.Nodes;
using Microsoft.Playwright;
using static Microsoft.Playwright.Assertions;

namespace Morema.E2E;

/// <summary>The dialogs of a trip in the Tesla's trip log, and the trip export page.</summary>
[Collection("app")]
public class TripTests(App app)
{
    private const string Tesla = "26a37033-4b4f-46fe-95b1-1a442c7afe54";
    private readonly int _mark = app.Console.Count;
    private IPage Page => app.Page;
    /// <summary>
    /// The open dialog is matched as a fixed-position element with tabindex -1.
    /// </summary>
    private ILocator Dialog => Page.Locator("div.position-fixed[tabindex='-1']");

    // The Tesla's one trip of this month and its row in the trip log.
    private async Task<(string Id, ILocator Row)> OpenTrip()
    {
        // The first instant of the current UTC month; it goes into the query in round-trip ("O")
        // format as the lower date bound.
        var start = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc);
        // The first item of the returned page is taken as the trip under test.
        var id = (await app.Get($"api/triplog?resourceId={Tesla}&startUtc={start:O}"))["items"]![0]!["id"]!.ToString();
        await app.Open($"/resources/{Tesla}");
        await Page.Locator(".nav-tabs .nav-link", new() { HasText = "Kørebog" }).ClickAsync();
        // Playwright locators resolve on each use, so this one still finds the row after the page
        // is reloaded.
        return (id, Page.Locator(".sf-grid tbody tr:has(.sf-icon)"));
    }

    /// <summary>
    /// `done` is the condition the trip entry must meet before `app.GetWhen` hands it back.
    /// </summary>
    private Task<JsonNode> Trip(string id, Func<JsonNode, bool> done) => app.GetWhen($"api/triplog/{Tesla}/trip-entries/{id}", done);

    /// <summary>
    /// A plain-text file whose content is its own name in UTF-8.
    /// </summary>
    private static FilePayload File(string name) => new() { Name = name, MimeType = "text/plain", Buffer = System.Text.Encoding.UTF8.GetBytes(name) };

    [Fact]
    public async Task ExpenseIsCreatedWithAFileAndEdited()
    {
        var (id, row) = await OpenTrip();
        await row.Locator(".fa-receipt").ClickAsync();
        await Page.ClickAsync("#create-expense-button");
        await Dialog.Locator("input[type=text]").FillAsync("Bro");
        await Dialog.Locator("input[type=number]").FillAsync("245.5");
        // Tab moves focus away from the amount field, which commits its value before the file is
        // picked.
        await Dialog.Locator("input[type=number]").PressAsync("Tab");
        await Dialog.Locator("input[type=file]").SetInputFilesAsync(File("kvittering.txt"));
        // The upload already creates the expense on the server, so the test waits for it before
        // saving.
        await Trip(id, t => t["expenses"]!.AsArray().Count > 0);
        await Page.ClickAsync("#save-expense-button");
        await Expect(Dialog).ToHaveCountAsync(0);
        var expenses = (await Trip(id, _ => true))["expenses"]!.AsArray();
        // Exactly one expense is expected, with the typed title and amount and the uploaded file's
        // one blob id.
        Assert.Equal(("Bro", 245.5, 1), ((string)expenses.Single()!["title"]!, (double)expenses[0]!["amount"]!, expenses[0]!["blobIds"]!.AsArray().Count));

        (_, row) = await OpenTrip();
        await row.Locator(".fa-receipt").ClickAsync();
        await Dialog.Locator("#edit-expense-button").ClickAsync();
        // The file attached when the expense was created is listed in the edit dialog.
        await Expect(Dialog).ToContainTextAsync("kvittering.txt");
        await Dialog.Locator("input[type=text]").FillAsync("Brobizz");
        await Dialog.Locator("input[type=text]").PressAsync("Tab");
        await Page.ClickAsync("#save-expense-button");
        // The title changes, while the amount and the single attached file stay as they were.
        expenses = (await Trip(id, t => (string)t["expenses"]![0]!["title"]! == "Brobizz"))["expenses"]!.AsArray();
        Assert.Equal(("Brobizz", 245.5, 1), ((string)expenses.Single()!["title"]!, (double)expenses[0]!["amount"]!, expenses[0]!["blobIds"]!.AsArray().Count));
        Assert.Empty(app.ErrorsSince(_mark));
    }

    [Fact]
    public async Task AttachmentIsUploadedListedAndRemoved()
    {
        var (id, row) = await OpenTrip();
        await row.Locator(".fa-paperclip-vertical").ClickAsync();
        // The list item whose text contains "bilag", the uploaded file's name.
        var file = Dialog.Locator("li", new() { HasText = "bilag" });
        // Removed right after its upload, then uploaded again and removed after reopening.
        for (var reopen = 0; reopen < 2; reopen++)
        {
            await Dialog.Locator("input[type=file]").SetInputFilesAsync(File("bilag.txt"));
            // After each upload the server must list exactly one attachment.
            Assert.Single((await Trip(id, t => t["attachments"]!.AsArray().Count > 0))["attachments"]!.AsArray());
            // On the second pass the dialog is closed and reopened, so removal is also tried on a
            // list loaded from the server.
            if (reopen == 1)
            {
                await Page.ClickAsync("#export-close-button-route");
                await row.Locator(".fa-paperclip-vertical").ClickAsync();
            }
            await Expect(file).ToHaveCountAsync(1);
            await file.Locator(".btn-close").ClickAsync();
            // The test waits until the server lists no attachments, so the next pass starts from
            // an empty list.
            Assert.Empty((await Trip(id, t => t["attachments"]!.AsArray().Count == 0))["attachments"]!.AsArray());
        }
        Assert.Empty(app.ErrorsSince(_mark));
    }

    [Fact]
    public async Task CommentIsEditedAndSaved()
    {
        var (id, row) = await OpenTrip();
        await row.Locator(".fa-comment").ClickAsync();
        var box = Dialog.Locator("textarea");
        // The comment the trip already has in the test data.
        await Expect(box).ToHaveValueAsync("Kundebesøg");
        await box.FillAsync("Kundebesøg og frokost");
        await box.PressAsync("Tab");
        await Page.ClickAsync("#save-triplog-button");
        await Expect(Dialog).ToHaveCountAsync(0);
        // The test waits until the comment differs from the old one, then requires exactly the
        // typed text.
        Assert.Equal("Kundebesøg og frokost", (string)(await Trip(id, t => (string)t["comment"]! != "Kundebesøg"))["comment"]!);
        Assert.Empty(app.ErrorsSince(_mark));
    }

    [Fact]
    public async Task RouteDialogShowsTheRouteAndDetailsAndExports()
    {
        var (id, row) = await OpenTrip();
        await row.Locator(".fa-location-dot").ClickAsync();
        await Expect(Dialog).ToContainTextAsync("Jernbanegade 1, 4000 Roskilde - Stationsvej 1, 3400 Hillerød");
        // Passes once at least one SVG path is drawn, that is, once the route has been rendered.
        await Expect(Dialog.Locator("svg path")).Not.ToHaveCountAsync(0);
        await Page.ClickAsync("#export-button-route");
        // Export opens the export page for this resource and trip.
        await Page.WaitForURLAsync($"**/resources/{Tesla}/trips/log/{id}/export");
        Assert.Empty(app.ErrorsSince(_mark));
    }

    [Fact]
    public async Task ExportPageShowsTheRoutePrintsOnceAndGoesBack()
    {
        var (id, _) = await OpenTrip();
        // A second mark, taken after the trip log has loaded, so the print count below covers only
        // the export page.
        var mark = app.Console.Count;
        await Page.GotoAsync($"/resources/{Tesla}/trips/log/{id}/export");
        await Expect(Dialog).ToContainTextAsync("Tesla Model 3 GH 45 678");
        await Expect(Dialog.Locator("svg path")).Not.ToHaveCountAsync(0);
        // The export page logs its `window.print` call to the console.
        await app.WaitForLog(mark, "window.print");
        // Escape leaves the export page and goes back to the resource page.
        await Page.Keyboard.PressAsync("Escape");
        // Polls the address: waiting for the back navigation's load event can miss it.
        await Expect(Page).ToHaveURLAsync($"{App.Origin}/resources/{Tesla}");
        // Waiting for the initials lets the resource page finish loading before the console lines
        // are counted.
        await Page.Locator(App.Initials).WaitForAsync();
        // Exactly one print line proves the page printed only once.
        Assert.Single(app.Console.Skip(mark), l => l.Contains("window.print"));
        Assert.Empty(app.ErrorsSince(_mark));
    }
}
