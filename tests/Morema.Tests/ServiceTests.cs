/*
 * Checks client services against a fake API: loading and looking up localized texts, the trip log
 * service's requests and their JSON bodies, how a trip read from the API is mapped, and
 * elapsed-time formatting. Each test records the calls its AddClient lambda answered and parses
 * the request bodies with JsonDocument. The static constructor configures the Mapster trip
 * mappings once, before any test in the class runs.
 */
using System.Text.Json;
using Bunit;
using Pelravel.Web.Morema.Client.Extensions;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Shared.Models;
using Pelravel.Web.Morema.Shared.ViewModels;
using Xunit;

namespace Morema.Tests;

public class ServiceTests : BunitContext
{
    /// <summary>
    /// These ids are fresh on each run and shared by all tests: R is the resource, T the trip, E
    /// the expense, and A to C the files.
    /// </summary>
    private static readonly Guid R = Guid.NewGuid(), T = Guid.NewGuid(), E = Guid.NewGuid(), A = Guid.NewGuid(), B = Guid.NewGuid(), C = Guid.NewGuid();

    static ServiceTests() => Pelravel.Web.Morema.Client.Configurations.Mapster.ConfigureTrip();

    [Fact]
    public async Task Texts_lose_their_prefix_and_a_failed_load_keeps_the_last_texts()
    {
        this.AddClient(r => r switch
        {
            // A text without a value falls back to its key.
            "GET /api/configuration/localization/da-dk/morema.web" => """{"morema.web.save":"Gem","morema.web.menu.items.resource.text":"Ressourcer","morema.web.close":"Luk","morema.web.blank":null}""",
            "GET /api/configuration/localization/da-dk/morema.shared" => """{"morema.shared.cancel":"Annuller","morema.shared.close":"Luk delt"}""",
            "GET /api/configuration/localization/da-dk/syncfusion.blazor" => """{"syncfusion.blazor.Grid_Search":"Søg"}""",
            // A key without its prefix fails the whole load.
            "GET /api/configuration/localization/en-gb/morema.web" => """{"save":"Save"}""",
            _ => null
        });
        var texts = this.Get<ILocalizationService>();

        // Keys lose their bundle prefix, and close, which is in two bundles, takes the morema.web
        // text. An unknown key comes back as itself, and a null value as its full prefixed key.
        await texts.UpdateAsync("da-dk");
        Assert.Equal(["Gem", "Ressourcer", "Annuller", "Luk", "missing.key", "Søg", "morema.web.blank"],
            [texts["save"].Value, texts["menu.items.resource.text"].Value, texts["cancel"].Value, texts["close"].Value, texts["missing.key"].Value, texts.GetText("Grid_Search"), texts["blank"].Value]);

        // The en-gb load fails, so the Danish texts stay.
        await texts.UpdateAsync("en-gb");
        Assert.Equal("Gem", texts["save"].Value);
    }

    [Theory]
    [InlineData(true)]  // the expense's own files first, then the new ones, each once
    [InlineData(false)] // an expense the trip does not hold: only the new files are sent
    public async Task Updating_an_expense_merges_its_file_ids(bool onTrip)
    {
        // Every request is answered with one expense holding A, B and C.
        var api = this.AddClient(_ => $$"""[{"expenseId":"{{E}}","title":"Parkering","amount":12.5,"blobIds":["{{A}}","{{B}}","{{C}}"]}]""");
        var trip = new TripViewModel { Id = T, ResourceId = R, Expenses = onTrip ? [new() { ExpenseId = E, BlobIds = [A, B] }] : [] };

        // B is already on the expense and C is new.
        var result = await this.Get<ITripLogService>().UpdateTripExpense(trip, [new() { FileResourceId = B }, new() { FileResourceId = C }], 12.5, "Parkering", E);

        var (request, body) = Assert.Single(api.Calls);
        Assert.Equal($"PATCH /api/triplog/{R}/trip-entries/{T}/expenses", request);
        var sent = JsonDocument.Parse(body!).RootElement;
        Assert.Equal(E, sent.GetProperty("expenseId").GetGuid());
        // On the trip, the expense's A and B come first and only C is appended, giving A, B, C.
        // Otherwise only the new B and C are sent.
        Assert.Equal(onTrip ? [A, B, C] : [B, C], sent.GetProperty("fileIds").EnumerateArray().Select(x => x.GetGuid()));
        // The result is taken from the server's answer.
        Assert.Equal([A, B, C], Assert.Single(result!).BlobIds);
    }

    [Theory]
    [InlineData(TripType.Commercial, "Business", true)]
    [InlineData(TripType.Private, "Private", false)] // the server rejects it: the caller is told
    [InlineData(null, null, true)] // a trip type it cannot send: nothing is sent, and the caller is told
    public async Task Updating_a_trip_sends_its_type_by_name(TripType? type, string? sent, bool accepted)
    {
        // A rejected update gets null, which makes the request fail.
        var api = this.AddClient(_ => accepted ? "{}" : null);

        var update = () => this.Get<ITripLogService>().UpdateTrip(new TripViewModel { Id = T, ResourceId = R, TripType = type, Comment = "Kunde" });

        // Only a sendable type that the server accepts completes, and the other cases must throw.
        if (accepted && sent is not null) await update();
        else await Assert.ThrowsAnyAsync<Exception>(update);
        // Commercial goes out as Business. A null type sends nothing, so SingleOrDefault yields
        // null.
        Assert.Equal(sent, api.Calls.Select(c => JsonDocument.Parse(c.Body!).RootElement.GetProperty("tripType").GetString()).SingleOrDefault());
        Assert.All(api.Calls, c => Assert.Equal($"PATCH /api/triplog/{R}/trip-entries/{T}", c.Request));
    }

    [Fact]
    public async Task The_latest_trips_cover_the_whole_current_month()
    {
        var api = this.AddClient(_ => """{"items":[]}""");
        var now = DateTime.UtcNow;
        // Midnight UTC on the first day of the current month.
        var start = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc);

        // Page 1 of size 20 becomes skip=20, that is, page times size.
        await this.Get<ITripLogService>().GetTripLogLatest(R, 1, 20);

        // The range ends one millisecond before the next month, in round-trip format, e.g. at
        // 23:59:59.999 on the month's last day.
        Assert.Equal($"GET /api/triplog/?resourceId={R}&startUtc={start:O}&endUtc={start.AddMonths(1).AddMilliseconds(-1):O}&skip=20&take=20",
            Assert.Single(api.Calls).Request);
    }

    [Fact]
    public async Task A_trip_read_from_the_api_keeps_its_points_type_and_expenses()
    {
        this.AddClient(r => r == $"GET /api/triplog/{R}/trip-entries/{T}"
            ? $$"""
              {"id":"{{T}}","resourceId":"{{R}}","startedAt":"2024-03-05T10:00:00Z","endedAt":"2024-03-05T11:30:00Z",
               "origin":{"type":"Point","coordinates":[10.2,56.1]},"tripType":"Commercial","comment":"Kunde",
               "expenses":[{"expenseId":"{{E}}","title":"Bro","amount":30,"blobIds":["{{A}}"]}]}
              """
            : null);

        var trip = await this.Get<ITripLogService>().GetTrip(R, T);

        // In GeoJSON order, X is the longitude 10.2 and Y the latitude 56.1.
        Assert.Equal((10.2, 56.1), (trip.Origin!.X, trip.Origin.Y));
        // The API's Commercial reads back as Business, the reverse of the naming used when
        // sending.
        Assert.Equal(TripType.Business, trip.TripType);
        // 10:00 to 11:30 gives 90 minutes.
        Assert.Equal(TimeSpan.FromMinutes(90), trip.Duration);
        Assert.Equal(("Bro", 30d, A), (trip.Expenses[0].Title, trip.Expenses[0].Amount, trip.Expenses[0].BlobIds.Single()));
    }

    /// <summary>
    /// From one day up, it shows days and hours. Below a day it shows hours and minutes, and below
    /// an hour minutes and seconds, even when the minutes are 0. A negative span shows as positive.
    /// </summary>
    [Theory]
    [InlineData(1, 2, 30, 0, "1 d 2 t")]
    [InlineData(0, 1, 30, 0, "1 t 30 min")]
    [InlineData(0, 0, 5, 3, "5 min 3 s")]
    [InlineData(0, 0, 0, 45, "0 min 45 s")]
    [InlineData(0, -1, -30, 0, "1 t 30 min")] // the sign is dropped
    public void Elapsed_time_shows_its_two_largest_units(int days, int hours, int minutes, int seconds, string shown) =>
        Assert.Equal(shown, new TimeSpan(days, hours, minutes, seconds).FormatElapsedTime());
}
