/*
 * bUnit tests of the client's grid query adaptors, column generators and grid components, all run
 * over `FakeApi` through `AddClient`. The adaptor tests pass a `DataManagerRequest` to
 * `ReadAsync`. They check the request line `FakeApi` recorded and how the JSON answer maps to
 * counts and `TripViewModel` rows. The column tests put saved settings into `api.Saved` and
 * compare each generated column's field, index and visibility. The component tests render
 * `MoremaGrid`, `ExpenseColumn` and `MoremaFileUpload` and click through them. They wait with
 * `Client.Eventually` for saves that end without a render.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Pelravel.Web.Morema.Client.Components.Datagrid;
using Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.ComplexTypes;
using Pelravel.Web.Morema.Client.Components.Inputs;
using Pelravel.Web.Morema.Client.Components.Datagrid.GridColumnGenerator;
using Pelravel.Web.Morema.Client.Services.DataAdaptor;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Models;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Configuration;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Settings;
using Pelravel.Common.Dataverse.Models.Resources;
using Pelravel.Web.Morema.Shared.Models;
using Pelravel.Web.Morema.Shared.ViewModels;
using Syncfusion.Blazor.Data;
using Xunit;

namespace Morema.Tests;

/// <summary>
/// xUnit creates an instance for each test, so each test gets its own bUnit context and service
/// collection for `AddClient` to fill.
/// </summary>
public class GridTests : BunitContext
{
    /// <summary>
    /// New ids for each run are written into the JSON answers, so the assertions check that ids are
    /// carried through rather than matching fixed values.
    /// </summary>
    private static readonly Guid R = Guid.NewGuid(), T = Guid.NewGuid(), E = Guid.NewGuid(), A = Guid.NewGuid(), B = Guid.NewGuid();

    /// <summary>
    /// The trip mapping is configured once for the class, before any adaptor maps rows to
    /// `TripViewModel`.
    /// </summary>
    static GridTests() => Pelravel.Web.Morema.Client.Configurations.Mapster.ConfigureTrip();

    /// <summary>
    /// Fields are given comma-separated and split into a list, so "plate,name" becomes two fields
    /// in one search.
    /// </summary>
    private static SearchFilter Search(string fields, string key, string op) => new() { Fields = [.. fields.Split(',')], Key = key, Operator = op };

    /// <summary>
    /// Each case pairs a request with the query string expected after "GET /api/resources/query?".
    /// </summary>
    public static TheoryData<DataManagerRequest, string> VehicleQueries => new()
    {
        // No paging asks for one row; unset and unreadable date bounds are dropped.
        {
            new() { Search = [Search("StartedAt", DateTime.MinValue.ToString("O"), "LargerOrEqualThan"), Search("EndedAt", "soon", "SmallerOrEqualThan")] },
            "take=1&skip=0"
        },
        // A set date bound stays; sort, search over fields and the non-null parameters follow in order.
        {
            new()
            {
                // Take 20 and Skip 40 are sent as they are; the null `ResourceId` parameter is
                // dropped and `true` is written as "True".
                Take = 20, Skip = 40, Sorted = [new() { Name = "plate", Direction = "Descending" }],
                Search = [Search("EndedAt", "2024-03-31T23:59:59.9990000Z", "SmallerOrEqualThan"), Search("plate,name", "AB", "contains")],
                Params = new Dictionary<string, object?> { ["ResourceId"] = null, ["active"] = true }
            },
            "take=20&skip=40&sort=plate Descending&search=EndedAt SmallerOrEqualThan '2024-03-31T23:59:59.9990000Z'&search=plate,name contains 'AB'&active=True"
        },
    };

    [Theory]
    [MemberData(nameof(VehicleQueries))]
    public async Task Vehicle_queries_carry_paging_sorting_and_search_without_unset_dates(DataManagerRequest request, string query)
    {
        var api = this.AddClient(_ => """{"items":[{"id":"a"}],"totalItems":7}""");
        // Counts are asked for only when a page size is set. The adaptor then returns a
        // `DataResult` with `totalItems`; otherwise it returns a plain list of the rows.
        request.RequiresCounts = request.Take > 0;

        var result = await this.Get<VehicleQueryDataAdaptor>().ReadAsync(request);

        Assert.Equal($"GET /api/resources/query?{query}", Assert.Single(api.Calls).Request);
        // The first case has Take 0, so it expects the list's 1 row; the second has Take 20, so it
        // expects the total of 7.
        Assert.Equal(request.RequiresCounts ? 7 : 1, result is DataResult data ? data.Count : ((System.Collections.IList)result).Count);
    }

    [Fact]
    public async Task Trip_rows_are_read_for_their_resource_and_mapped_to_trips()
    {
        // One trip row in PascalCase, with an origin at (10.2, 56.1), a destination at (0, 0), one
        // expense and one attachment sharing blob `B`.
        var api = this.AddClient(_ => $$"""
            {"items":[{"Id":"{{T}}","ResourceId":"{{R}}","StartedAt":"2024-03-05T10:00:00","EndedAt":"2024-03-05T11:30:00",
              "Origin":{"type":"Point","coordinates":[10.2,56.1]},"Destination":{"type":"Point","coordinates":[0,0]},
              "OriginAddress":"Aarhus","Length":12345,"EmissionsCo2":1.5,"Comment":"Kunde","TripType":"Private",
              "Expenses":[{"ExpenseId":"{{E}}","Title":"Bro","Amount":30,"BlobIds":["{{B}}"]}],
              "Attachments":[{"AttachmentId":"{{A}}","BlobId":"{{B}}"}]}],"totalItems":41}
            """);
        var request = new DataManagerRequest { Take = 20, Skip = 20, RequiresCounts = true, Params = new Dictionary<string, object?> { ["ResourceId"] = R } };

        var result = (DataResult)await this.Get<TripLogQueryDataAdaptor>().ReadAsync(request);

        // The resource id appears both in the path and, from `Params`, in the query.
        Assert.Equal($"GET /api/triplog/{R}/query?take=20&skip=20&ResourceId={R}", Assert.Single(api.Calls).Request);
        Assert.Equal(41, result.Count);
        var trip = Assert.IsType<TripViewModel>(Assert.Single(result.Result!));
        // The duration is worked out from the two times: 11:30 minus 10:00 gives 90 minutes.
        Assert.Equal((T, R, new DateTime(2024, 3, 5, 10, 0, 0), TimeSpan.FromMinutes(90)), (trip.Id, trip.ResourceId, trip.StartedAt, trip.Duration!.Value));
        // The destination at (0, 0) reads as an empty point.
        Assert.Equal((10.2, 56.1, true), (trip.Origin!.X, trip.Origin.Y, trip.Destination!.IsEmpty));
        Assert.Equal(("Aarhus", 12345d, 1.5d, "Kunde", TripType.Private), (trip.OriginAddress, trip.Length, trip.EmissionsCo2, trip.Comment, trip.TripType));
        Assert.Equal((E, "Bro", 30d, B), (trip.Expenses[0].ExpenseId, trip.Expenses[0].Title, trip.Expenses[0].Amount, trip.Expenses[0].BlobIds.Single()));
        Assert.Equal((A, B), (trip.Attachments[0].AttachmentId, trip.Attachments[0].BlobId));
    }

    [Fact]
    public async Task A_trip_with_empty_fields_reads_as_a_trip_without_them()
    {
        // A trip still under way: no end, destination, type, expenses or attachments yet.
        this.AddClient(_ => $$"""
            {"items":[{"Id":"{{T}}","StartedAt":"2024-03-05T10:00:00","EndedAt":null,"Origin":null,"Destination":null,
              "TripType":null,"Expenses":null,"Attachments":null}],"totalItems":1}
            """);

        // With no Take, `RequiresCounts` stays false, so the result is a plain
        // `List<TripViewModel>` and not a `DataResult`.
        var trips = (List<TripViewModel>)(await this.Get<TripLogQueryDataAdaptor>().ReadAsync(new() { Params = new Dictionary<string, object?> { ["ResourceId"] = R } }))!;

        var trip = Assert.Single(trips);
        // A null end reads as `DateTime.MinValue`, null points as empty points, and the null trip
        // type stays null.
        Assert.Equal((T, DateTime.MinValue, true, true, null), (trip.Id, trip.EndedAt, trip.Origin!.IsEmpty, trip.Destination!.IsEmpty, trip.TripType));
        Assert.Empty(trip.Expenses);
        Assert.Empty(trip.Attachments);
    }

    [Fact]
    public async Task Search_text_reaches_the_server_as_typed()
    {
        var api = this.AddClient(_ => """{"items":[],"totalItems":0}""");
        // The search text holds &, # and +, which would break the query string if sent unescaped.
        var request = new DataManagerRequest { Take = 20, Search = [Search("plate", "A&B #1+2", "contains")], Params = new Dictionary<string, object?> { ["ResourceId"] = R } };

        await this.Get<VehicleQueryDataAdaptor>().ReadAsync(request);
        await this.Get<TripLogQueryDataAdaptor>().ReadAsync(request);

        // `Sent` keeps the addresses before unescaping. When parsed back, each search value must
        // equal the typed text, so the characters were escaped and not split into other
        // parameters.
        Assert.All(api.Sent, uri => Assert.Equal("plate contains 'A&B #1+2'", System.Web.HttpUtility.ParseQueryString(uri.Query)["search"]));
        // One request is expected from each adaptor.
        Assert.Equal(2, api.Sent.Count);
    }

    [Theory]
    [InlineData("Commercial", TripType.Commercial)]
    [InlineData("Business", null)] // a name the query API does not use throws
    public async Task Trip_type_names_from_the_query_map_to_trip_types(string name, TripType? type)
    {
        this.AddClient(_ => $$"""{"items":[{"Id":"{{T}}","TripType":"{{name}}"}],"totalItems":1}""");
        var read = () => this.Get<TripLogQueryDataAdaptor>().ReadAsync(new() { Params = new Dictionary<string, object?> { ["ResourceId"] = R } });

        // A null expected type means the read must throw instead of mapping the row.
        if (type is null)
            await Assert.ThrowsAsync<NotImplementedException>(read);
        else
            Assert.Equal(type, Assert.IsType<TripViewModel>(Assert.Single((List<TripViewModel>)(await read())!)).TripType);
    }

    [Fact]
    public async Task Vehicle_columns_follow_the_saved_selection_then_the_other_fields()
    {
        // Only the vehicle model request gets an answer; every other non-settings call gets 404.
        var api = this.AddClient(r => r == "GET /api/resources/models/vehicle"
            ? """[{"name":"plate"},{"name":"km","dataType":"Int"},{"name":"color"}]"""
            : null);
        // "ghost" is saved but is not a field of the model.
        api.Saved["VehicleDatagridSettings"] = """{"columnsSelected":["km","ghost","plate"]}""";

        var columns = await this.Get<IServiceProvider>().GetRequiredKeyedService<IDataGridColumnGenerator>("vehicle").GenerateColumnsModels();

        // The saved "km" and "plate" come first with indexes 0 and 1 and are visible, and "ghost"
        // is skipped. Color follows at index 2, hidden. Then come name and id, hidden, and Edit,
        // visible.
        Assert.Equal(["km 0 True", "plate 1 True", "color 2 False", "name 0 False", "id 0 False", "Edit 0 True"],
            columns.Select(c => $"{c.Field} {c.Index} {c.Visible}"));
        // Header text is a localization key ending with the field name.
        Assert.Equal("ui.datagrid.resources.header.km", columns[0].HeaderText);
        // Index 4 is the id column, which is the primary key.
        Assert.True(columns[4].IsPrimaryKey);
    }

    [Fact]
    public void Vehicle_fields_come_from_every_resource_model_with_tabs()
    {
        // A model built without fields gets no tabs at all.
        static ResourceModel Model(params string[] fields) => new()
        {
            Tabs = fields.Length == 0 ? [] : [new() { Categories = [new() { Entries = [.. fields.Select(f => new ResourceModelEntry { FieldModel = new() { Name = f } })] }] }]
        };

        // Fields are gathered over all models. The first model gives plate, the empty one adds
        // nothing, and the third adds km while its repeated plate is dropped.
        var fields = VehicleColumnGridGenerator.GetDataTypes([Model("plate"), Model(), Model("km", "plate")]);

        Assert.Equal(["plate", "km"], fields.Keys);
    }

    [Fact]
    public async Task Trip_columns_follow_the_saved_selection_and_end_with_the_enabled_icon_columns()
    {
        // With no answer function, every call outside the settings store gets 404.
        var api = this.AddClient();
        api.Saved["TripLogDatagridSettings"] = """{"columnsSelected":["Length","Origin","StartedAt"]}""";
        // Expenses and the route map are on, and attachments and comments are off.
        api.Saved["TripLogFeatureSettings"] = """{"expenses":true,"attachments":false,"tripRouteMap":true,"comments":false}""";

        var columns = await this.Get<IServiceProvider>().GetRequiredKeyedService<IDataGridColumnGenerator>("triplog").GenerateColumnsModels();

        // The saved Length and StartedAt are visible, and Origin, though saved, does not appear.
        // The other fields are hidden with their own indexes, and the list ends with the Expenses
        // and TripRoute icon columns, matching the enabled features.
        Assert.Equal(["Length 0 True", "StartedAt 2 True", "id 0 False", "resourceId 0 False", "TripId 5 False", "EndedAt 6 False",
                "Duration 7 False", "OriginAddress 8 False", "DestinationAddress 10 False", "EmissionsCo2 11 False", "TripType 12 False",
                "Comment 13 False", "Expenses 0 True", "TripRoute 0 True"],
            columns.Select(c => $"{c.Field} {c.Index} {c.Visible}"));
        Assert.Equal("ui.datagrid.triplog.header.Length", columns[0].HeaderText);
    }

    [Fact]
    public async Task The_grid_saves_the_picked_page_size_and_the_chosen_columns_for_the_next_load()
    {
        // Only the model request and query requests are answered.
        var api = this.AddClient(r => r switch
        {
            "GET /api/resources/models/vehicle" => """[{"name":"plate"},{"name":"km","dataType":"Int"}]""",
            _ when r.StartsWith("GET /api/resources/query?") => """{"items":[{"id":"a","name":"Bil 1","plate":"AB 12 345","km":1200}],"totalItems":1}""",
            _ => null
        });
        api.Saved["VehicleDatagridSettings"] = """{"columnsSelected":["plate"]}""";
        // The container-size call from JavaScript returns 800 by 730.
        JSInterop.Setup<MoremaGrid.ContainerSize>("getContainerSize", _ => true).SetResult(new() { Width = 800, Height = 730 });

        var grid = Render<MoremaGrid>(p => p.Add(x => x.ResourceType, "vehicle"));
        grid.WaitForAssertion(() => Assert.Contains("AB 12 345", grid.Markup));
        // From that container the grid is given a width of 800 and a height of 600.
        Assert.Equal(("600", "800"), (grid.Instance.GridHeight, grid.Instance.GridWidth));
        // The grid's unset date bounds never reach the query.
        Assert.Contains(api.Calls, c => c.Request == "GET /api/resources/query?take=20&skip=0");

        // Picking 50 in the page-size select saves `pageSize` 50 under DatagridSettings.
        await grid.InvokeAsync(() => grid.Find("select").Change("50"));
        await Client.Eventually(() => Assert.Contains("\"pageSize\":50", api.Saved.GetValueOrDefault("DatagridSettings")));
        await grid.InvokeAsync(() => grid.Find("button[id$=_columnchooser]").Click());
        // Checking the second entry in the column chooser adds km, and the save then lists plate,
        // km and Edit.
        await grid.InvokeAsync(() => grid.Find(".dropdown-menu label:nth-child(2) input").Change(true));
        await Client.Eventually(() => Assert.Equal("""{"columnsSelected":["plate","km","Edit"]}""", api.Saved["VehicleDatagridSettings"]));
        // Dragging km onto plate's header puts it first.
        await grid.InvokeAsync(() => grid.Find("th:nth-child(2)").DragStart());
        await grid.InvokeAsync(() => grid.Find("th:nth-child(1)").Drop());
        await Client.Eventually(() => Assert.Equal("""{"columnsSelected":["km","plate","Edit"]}""", api.Saved["VehicleDatagridSettings"]));

        // The next load reads the saved page size back.
        var next = new DynamicUserSettings<DatagridSettings>(new AuthenticatedConfigurationService(api.Client()), NullLogger<DynamicUserSettings<DatagridSettings>>.Instance);
        // `Value` is read only after initialization has loaded it from the API.
        await next.PerformInitializationAsync();
        Assert.Equal(50, next.Value.PageSize);
    }

    [Fact]
    public async Task A_new_expense_the_server_does_not_take_leaves_the_trip_as_it_was()
    {
        // The resource and the trip entry are answered, and everything else gets 404.
        var api = this.AddClient(r => r switch
        {
            _ when r == $"GET /api/resources/{R}" => """{"resourceName":"Bil 1"}""",
            _ when r == $"GET /api/triplog/{R}/trip-entries/{T}" => $$"""{"id":"{{T}}","resourceId":"{{R}}","expenses":[]}""",
            _ => null // the new expense is refused
        });
        // The column is rendered for a trip with no expenses.
        var column = Render<ExpenseColumn>(p => p.Add(x => x.Context, new TripViewModel { Id = T, ResourceId = R }));

        // Opens the expenses, starts a new one, types its title and saves it.
        await column.InvokeAsync(() => column.Find("span[role=button]").Click());
        column.WaitForElement("#create-expense-button").Click();
        await column.InvokeAsync(() => column.Find("input").Change("Parkering"));
        await column.Find("#save-expense-button").ClickAsync(new());

        Assert.Contains(api.Calls, c => c.Request == $"POST /api/triplog/{R}/trip-entries/{T}/expenses");
        // The refused POST must not surface as an unhandled exception from the renderer.
        Assert.False(Renderer.UnhandledException.IsCompleted);
        // After the refusal, no expense is left as the current one.
        Assert.Null(column.Instance.CurrentExpenseId);
    }

    [Fact]
    public async Task A_file_uploaded_without_a_list_from_the_parent_can_be_removed()
    {
        // The upload answers with the blob id as a JSON string, and the delete answers 200 with an
        // empty body.
        var api = this.AddClient(r => r switch
        {
            _ when r == $"POST /api/resources/{R}/files" => $"\"{B}\"",
            _ when r == $"DELETE /api/resources/{R}/files/{B}" => "",
            _ => null
        });
        // The file list is shown but no list is passed in, so the component builds it from its own
        // uploads.
        var upload = Render<MoremaFileUpload>(p => p.Add(x => x.ResourceId, R).Add(x => x.ShowFileList, true));

        // The file is uploaded through the component's `InputFile`.
        upload.FindComponent<Microsoft.AspNetCore.Components.Forms.InputFile>().UploadFiles(InputFileContent.CreateFromText("bilag", "bilag.txt"));
        await upload.InvokeAsync(() => upload.WaitForElement(".btn-close").Click());

        // The delete finishes without a render, so the test polls for the recorded call.
        await Client.Eventually(() => Assert.Contains(api.Calls, c => c.Request == $"DELETE /api/resources/{R}/files/{B}"));
    }
}
