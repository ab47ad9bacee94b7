// Stand-in for the Morema Web API: resources with their models, positions and map marker, the
// resource query, and each vehicle's trip log (trips, routes, expenses and attachments), from the
// seed files in Data/, changed in memory.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Converters;
using Pelravel.Common.Dataverse.Enums;
using Pelravel.Common.Dataverse.Models.Resources;
using Pelravel.Services.MoremaWebApi.Models.Requests.TripLogs;
using Pelravel.Services.MoremaWebApi.Models.Responses;
using Pelravel.Web.Morema.Shared.Models;

namespace Morema.Stubs.Server;

/// <summary>
/// The routes under api/ that the client's ResourceService, TripLogService and query adaptors call.
/// </summary>
public static class MoremaApi
{
    private record Resource(Guid Id, Guid ModelId, string Name, double[] Position, string Address, bool Active, JsonObject Fields);

    private record Model(string Category, ResourceModel Definition);

    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    // The trip query's rows keep the property names (PascalCase), as the trip adaptor reads them.
    private static readonly JsonSerializerOptions Rows = new() { Converters = { new GeoJsonConverterFactory() } };

    private static readonly string[] TripFields =
        ["Id", "ResourceId", "TripId", "StartedAt", "EndedAt", "Duration", "Origin", "OriginAddress", "Destination",
         "DestinationAddress", "Length", "EmissionsCo2", "TripType", "Comment", "Expenses", "Attachments"];

    private static readonly string[] Operators =
        ["contains", "startswith", "endswith", "equal", "notequal", "greaterthan", "greaterthanorequal", "largerorequalthan",
         "lessthan", "lessthanorequal", "smallerorequalthan"];

    private static readonly List<TripResponse> Trips = [];
    private static readonly Dictionary<Guid, List<List<Point>>> Routes = [];

    public static void MapMoremaApi(this WebApplication app)
    {
        var seed = Seed.Load("models.json");
        var types = seed["fields"]!.AsObject().ToDictionary(f => f.Key, f => Enum.Parse<ResourceFieldDataType>(f.Value!.ToString()));
        var markerFields = seed["markerFields"]!.AsObject().ToDictionary(f => Guid.Parse(f.Key), f => f.Value!.ToString());
        // A model's tabs are written as tab name -> category name -> field names.
        var models = seed["models"]!.AsArray().ToDictionary(m => (Guid)m!["id"]!, m => new Model(m!["category"]!.ToString(), new ResourceModel
        {
            Id = (Guid)m["id"]!,
            Name = m["name"]!.ToString(),
            Tabs = m["tabs"]!.AsObject().Select(t => new ResourceModelTab
            {
                Name = t.Key,
                Categories = t.Value!.AsObject().Select(c => new ResourceModelCategory
                {
                    Name = c.Key,
                    Entries = c.Value!.AsArray().Select(f => new ResourceModelEntry
                    {
                        FieldModel = new ResourceFieldModel { Name = f!.ToString(), DataType = types[f.ToString()] }
                    }).ToList()
                }).ToList()
            }).ToList()
        }));
        var resources = Seed.Load<List<Resource>>("resources.json", Web);
        LoadTrips(resources);

        var api = app.MapGroup("/api").RequireUser();
        Resource? Find(Guid id) => resources.Find(r => r.Id == id);
        string? Field(Resource r, string name) => r.Fields[name] switch
        {
            null => null,
            JsonValue v when v.TryGetValue<bool>(out var b) => b ? "yes" : "no",
            var v => v.ToString()
        };

        api.MapGet("resources/with-positions", (int page, int pageSize) => Paged(resources.Select(r => new ResourcePositionResponse
        {
            Id = r.Id,
            Name = r.Name,
            Position = new Point(r.Position[0], r.Position[1]),
            Fields = markerFields.Values.Where(r.Fields.ContainsKey).ToDictionary(f => f, f => Field(r, f) ?? "")
        }), page, pageSize));

        api.MapGet("resources/table", (int page, int pageSize) =>
            Paged(resources.Select(r => new ResourceTableResponse { Id = r.Id, Name = r.Name }), page, pageSize));

        api.MapGet("resources/marker/fields", () => markerFields.Keys);

        // The body names the fields the panel may show; none named means all of them.
        api.MapPost("resources/{id:guid}/marker", (Guid id, [FromBody] string[]? fieldModelKeys) =>
        {
            if (Find(id) is not { } r)
                return Results.NotFound();
            string? Shown(string name) => fieldModelKeys is null or [] || fieldModelKeys.Contains(name) ? Field(r, name) : null;
            TripResponse? last;
            lock (Trips)
                last = Trips.Where(t => t.ResourceId == id && t.EndedAt is not null).MaxBy(t => t.StartedAt);
            return Results.Json(new ResourceMarkerResponse
            {
                ResourceName = r.Name,
                ResourceIdentifier = Shown("registrationNumber") ?? Shown("serialNumber"),
                Make = Shown("make"),
                Model = Shown("model"),
                Description = Shown("description"),
                Address = r.Address,
                IsActive = r.Active,
                AmountDrivenM = last?.Length,
                TripDuration = last?.EndedAt - last?.StartedAt
            });
        });

        api.MapGet("resources/models", () => models.Values.Select(m => m.Definition));

        api.MapGet("resources/models/{category}", (string category) => models.Values.Where(m => m.Category == category)
            .SelectMany(m => m.Definition.Tabs!).SelectMany(t => t.Categories!).SelectMany(c => c.Entries!)
            .Select(e => e.FieldModel!).DistinctBy(f => f.Name));

        // Category names are shown as they come, so they are sent in the user's language.
        api.MapGet("resources/{id:guid}", (Guid id, HttpRequest request) => Find(id) is { } r
            ? Results.Json(new ResourceView
            {
                ResourceName = r.Name,
                Tabs = models[r.ModelId].Definition.Tabs!.Select(t => new ResourceTabResponse
                {
                    Name = t.Name!,
                    Categories = t.Categories!.Select(c => new ResourceCategoryResponse
                    {
                        Name = ConfigurationApi.Text(request, c.Name!),
                        Entries = c.Entries!.Select(e => new ResourceEntryResponse { Name = e.FieldModel!.Name!, Value = Field(r, e.FieldModel.Name!) ?? "" }).ToList()
                    }).ToList()
                }).ToList()
            })
            : Results.NotFound());

        api.MapGet("resources/{id:guid}/model", (Guid id) => Find(id) is { } r ? Results.Text(models[r.ModelId].Category) : Results.NotFound());

        api.MapGet("resources/query", (HttpRequest request) =>
        {
            var fields = types.Keys.Append("id").Append("name").ToList();
            var rows = resources.Select(r => r.Fields.Where(f => f.Value is not null)
                .Select(f => KeyValuePair.Create(f.Key, Typed(f.Value!, types[f.Key])))
                .Prepend(KeyValuePair.Create<string, object?>("name", r.Name))
                .Prepend(KeyValuePair.Create<string, object?>("id", r.Id)).ToDictionary());
            return Query(rows, fields, "id", request, Web);
        });

        MapTripLog(api.MapGroup("triplog"));
    }

    private static void MapTripLog(RouteGroupBuilder triplog)
    {
        TripResponse? Find(Guid resourceId, Guid tripId) => Trips.Find(t => t.Id == tripId && t.ResourceId == resourceId);

        // The client sends a value it does not have as an empty one: no bound, all trips, from 0.
        triplog.MapGet("", (Guid resourceId, string? startUtc, string? endUtc, string? skip, string? take) =>
        {
            var start = DateTime.MinValue;
            var end = DateTime.MaxValue;
            int from = 0, size = 0;
            if (startUtc is { Length: > 0 } && !DateTime.TryParse(startUtc, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out start)
                || endUtc is { Length: > 0 } && !DateTime.TryParse(endUtc, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out end)
                || skip is { Length: > 0 } && !int.TryParse(skip, out from) || take is { Length: > 0 } && !int.TryParse(take, out size))
                return Results.BadRequest("startUtc and endUtc must be dates, skip and take numbers.");
            lock (Trips)
            {
                var found = Trips.Where(t => t.ResourceId == resourceId && t.StartedAt >= start && t.StartedAt <= end).OrderByDescending(t => t.StartedAt).ToList();
                size = size > 0 ? size : Math.Max(found.Count, 1);
                return Results.Json(new Page<TripResponse>
                {
                    Items = found.Skip(from).Take(size).ToList(),
                    CurrentPage = from / size,
                    PageSize = size,
                    TotalItems = found.Count
                });
            }
        });

        triplog.MapGet("{resourceId:guid}/query", (Guid resourceId, HttpRequest request) =>
        {
            List<Dictionary<string, object?>> rows;
            lock (Trips)
                rows = Trips.Where(t => t.ResourceId == resourceId).OrderByDescending(t => t.StartedAt).Select(Row).ToList();
            return Query(rows, TripFields, "Id", request, Rows);
        });

        var trip = triplog.MapGroup("{resourceId:guid}/trip-entries/{tripId:guid}");
        trip.MapGet("", (Guid resourceId, Guid tripId) => Answer(resourceId, tripId, t => t));

        trip.MapGet("route", (Guid resourceId, Guid tripId) => Answer(resourceId, tripId, t => Routes[t.Id]));

        trip.MapPatch("", (Guid resourceId, Guid tripId, TripUpdateRequest update) => Answer(resourceId, tripId, t =>
        {
            t.StartedAt = update.StartedAt;
            t.EndedAt = update.EndedAt;
            t.Origin = update.Origin;
            t.OriginAddress = update.OriginAddress;
            t.Destination = update.Destination;
            t.DestinationAddress = update.DestinationAddress;
            t.Length = update.Length;
            t.EmissionsCo2 = update.EmissionsCo2;
            t.Comment = update.Comment;
            t.TripType = update.TripType == TripTypeUpdateRequest.Private ? TripType.Private : TripType.Business;
            return t;
        }));

        trip.MapPost("expenses", (Guid resourceId, Guid tripId, TripExpenseCreateRequest create) => Answer(resourceId, tripId, t =>
        {
            t.Expenses.Add(new TripExpenseResponse { ExpenseId = Guid.NewGuid(), Title = create.Title, Amount = create.Amount, BlobIds = create.FileIds });
            return t.Expenses;
        }));

        trip.MapPatch("expenses", (Guid resourceId, Guid tripId, TripExpenseUpdateRequest update) => Answer(resourceId, tripId, t =>
        {
            if (t.Expenses.Find(e => e.ExpenseId == update.ExpenseId) is not { } expense)
                return null;
            (expense.Title, expense.Amount, expense.BlobIds) = (update.Title, update.Amount, update.FileIds);
            return t.Expenses;
        }));

        trip.MapDelete("expenses/{expenseId:guid}", (Guid resourceId, Guid tripId, Guid expenseId) =>
            Answer(resourceId, tripId, t => t.Expenses.RemoveAll(e => e.ExpenseId == expenseId) > 0 ? t.Expenses : null));

        trip.MapPost("attachments", (Guid resourceId, Guid tripId, [FromBody] List<TripAttachmentUpdateRequest> add) => Answer(resourceId, tripId, t =>
        {
            t.Attachments.AddRange(add.Select(a => new TripAttachmentResponse { AttachmentId = a.AttachmentId, BlobId = a.FileId }));
            return t.Attachments;
        }));

        trip.MapDelete("attachments/{attachmentId:guid}", (Guid resourceId, Guid tripId, Guid attachmentId) =>
            Answer(resourceId, tripId, t => t.Attachments.RemoveAll(a => a.AttachmentId == attachmentId) > 0 ? t.Attachments : null));

        // Runs the change on the trip under the lock; a missing trip or item answers 404.
        IResult Answer(Guid resourceId, Guid tripId, Func<TripResponse, object?> change)
        {
            lock (Trips)
                return Find(resourceId, tripId) is { } t && change(t) is { } result ? Results.Json(result) : Results.NotFound();
        }
    }

    /// <summary>
    /// A page of <paramref name="items"/>; pages count from 0.
    /// </summary>
    private static IResult Paged<T>(IEnumerable<T> items, int page, int pageSize)
    {
        if (page < 0 || pageSize < 1)
            return Results.BadRequest("page must be 0 or more and pageSize 1 or more.");
        var all = items.ToList();
        return Results.Json(new Page<T> { Items = all.Skip(page * pageSize).Take(pageSize).ToList(), CurrentPage = page, PageSize = pageSize, TotalItems = all.Count });
    }

    /// <summary>
    /// Filters, sorts, selects and pages rows as the grid adaptors ask: take, skip, sort="field
    /// direction", search="fields operator 'value'" (fields "*" or a comma list) and select=fields.
    /// </summary>
    private static IResult Query(IEnumerable<Dictionary<string, object?>> rows, ICollection<string> fields, string key, HttpRequest request, JsonSerializerOptions options)
    {
        var q = request.Query;
        if (!int.TryParse(q["take"], out var take) || !int.TryParse(q["skip"], out var skip) || take < 1 || skip < 0)
            return Results.BadRequest("take must be 1 or more and skip 0 or more.");
        try
        {
            foreach (var search in q["search"])
            {
                var parts = search!.Split(' ', 3);
                var names = parts[0] == "*" ? fields : parts[0].Split(',');
                if (parts.Length < 3 || parts[2].Length < 2 || parts[2][0] != '\'' || parts[2][^1] != '\'' || !Operators.Contains(parts[1].ToLowerInvariant()))
                    return Results.BadRequest($"The search '{search}' is not \"fields operator 'value'\".");
                if (names.FirstOrDefault(n => !fields.Contains(n)) is { } unknown)
                    return Results.BadRequest($"Unknown field '{unknown}'.");
                // Over all fields ("*") a value that a field cannot hold is no match there.
                rows = rows.Where(row => names.Any(n => Matches(row.GetValueOrDefault(n), parts[1].ToLowerInvariant(), parts[2][1..^1], parts[0] == "*"))).ToList();
            }

            // Sorted by the last key first, then stably by the earlier ones.
            foreach (var sort in q["sort"].Reverse())
            {
                var parts = sort!.Split(' ');
                if (!fields.Contains(parts[0]) || parts.Length != 2 || parts[1].ToLowerInvariant() is not ("ascending" or "descending"))
                    return Results.BadRequest($"The sort '{sort}' is not \"field Ascending|Descending\" of a known field.");
                var comparer = Comparer<object?>.Create(Compare);
                rows = parts[1].Equals("descending", StringComparison.OrdinalIgnoreCase)
                    ? rows.OrderByDescending(r => r.GetValueOrDefault(parts[0]), comparer).ToList()
                    : rows.OrderBy(r => r.GetValueOrDefault(parts[0]), comparer).ToList();
            }
        }
        catch (FormatException e)
        {
            return Results.BadRequest(e.Message);
        }

        var all = rows.ToList();
        var select = q["select"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries).Append(key).ToHashSet();
        var items = all.Skip(skip).Take(take)
            .Select(r => select.Count > 1 ? r.Where(p => select.Contains(p.Key)).ToDictionary() : r).ToList();
        return Results.Json(new Page<Dictionary<string, object?>> { Items = items, CurrentPage = skip / take, PageSize = take, TotalItems = all.Count }, options);
    }

    private static bool Matches(object? value, string op, string text, bool lenient)
    {
        if (op is "contains" or "startswith" or "endswith")
        {
            var s = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            return op == "contains" ? s.Contains(text, StringComparison.OrdinalIgnoreCase)
                : op == "startswith" ? s.StartsWith(text, StringComparison.OrdinalIgnoreCase)
                : s.EndsWith(text, StringComparison.OrdinalIgnoreCase);
        }

        object? other;
        try
        {
            other = value switch
            {
                DateTime => DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d)
                    ? d : throw new FormatException($"'{text}' is not a date."),
                double => double.Parse(text, CultureInfo.InvariantCulture),
                long => long.Parse(text, CultureInfo.InvariantCulture),
                bool => bool.Parse(text),
                TimeSpan => TimeSpan.Parse(text, CultureInfo.InvariantCulture),
                _ => text
            };
        }
        catch (FormatException) when (lenient)
        {
            return false;
        }

        // The grids send the least date for a bound that is not set.
        if (other is DateTime date && date == DateTime.MinValue)
            return true;
        var c = Compare(value, other);
        return op switch
        {
            "equal" => c == 0,
            "notequal" => c != 0,
            "greaterthan" => c > 0,
            "greaterthanorequal" or "largerorequalthan" => c >= 0,
            "lessthan" => c < 0,
            _ => c <= 0
        };
    }

    // Nulls first; values of one type by their own order, others by their text.
    private static int Compare(object? a, object? b) =>
        a is null || b is null ? (a is null ? 0 : 1) - (b is null ? 0 : 1)
        : a.GetType() == b.GetType() && a is IComparable c ? c.CompareTo(b)
        : string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);

    private static object? Typed(JsonNode value, ResourceFieldDataType type) => type switch
    {
        ResourceFieldDataType.Int => (long)value,
        ResourceFieldDataType.Float => (double)value,
        ResourceFieldDataType.Boolean => (bool)value,
        ResourceFieldDataType.DateTime => DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
        _ => value.ToString()
    };

    /// <summary>
    /// A trip as a query row; values that are not set are left out.
    /// </summary>
    private static Dictionary<string, object?> Row(TripResponse t) => new Dictionary<string, object?>
    {
        ["Id"] = t.Id, ["ResourceId"] = t.ResourceId, ["TripId"] = t.TripId, ["StartedAt"] = t.StartedAt, ["EndedAt"] = t.EndedAt,
        ["Duration"] = t.EndedAt - t.StartedAt, ["Origin"] = t.Origin, ["OriginAddress"] = t.OriginAddress, ["Destination"] = t.Destination,
        ["DestinationAddress"] = t.DestinationAddress, ["Length"] = t.Length, ["EmissionsCo2"] = t.EmissionsCo2, ["Comment"] = t.Comment,
        ["TripType"] = t.TripType switch { null => null, TripType.Private => "Private", _ => "Commercial" },
        ["Expenses"] = t.Expenses, ["Attachments"] = t.Attachments
    }.Where(p => p.Value is not null).ToDictionary();

    /// <summary>
    /// Makes the seed trips: each row is [resource index, month (0 this, -1 the last), day, hour,
    /// minute, from place, to place, trip type, comment, expenses?]. Routes bend between the two
    /// places; the trips of this month keep to the days so far.
    /// </summary>
    private static void LoadTrips(List<Resource> resources)
    {
        var seed = Seed.Load("trips.json");
        var places = seed["places"]!.AsArray().Select(p => (Address: p![0]!.ToString(), X: (double)p[1]!, Y: (double)p[2]!)).ToList();
        var now = DateTime.UtcNow;
        var month = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc);
        foreach (var row in seed["trips"]!.AsArray())
        {
            var r = row!.AsArray();
            var (from, to) = (places[(int)r[5]!], places[(int)r[6]!]);
            var thisMonth = (int)r[1]! == 0;
            var day = thisMonth ? 1 + ((int)r[2]! - 1) % now.Day : (int)r[2]!;
            var points = Enumerable.Range(0, 13).Select(i => i / 12d).Select(f => new Point(
                from.X + (to.X - from.X) * f - (to.Y - from.Y) * 0.15 * Math.Sin(Math.PI * f),
                from.Y + (to.Y - from.Y) * f + (to.X - from.X) * 0.15 * Math.Sin(Math.PI * f))).ToList();
            var length = Math.Round(points.Zip(points.Skip(1), Distance).Sum());
            var duration = TimeSpan.FromMinutes(Math.Round(length / 1000)); // at 60 km/h
            var start = month.AddMonths((int)r[1]!).AddDays(day - 1).AddHours((int)r[3]!).AddMinutes((int)r[4]!);
            if (thisMonth && start + duration > now)
                start = now - duration - TimeSpan.FromMinutes(30);

            var id = Guid.NewGuid();
            Routes[id] = [points[..7], points[6..]];
            Trips.Add(new TripResponse
            {
                Id = id,
                ResourceId = resources[(int)r[0]!].Id,
                TripId = Guid.NewGuid(),
                StartedAt = start,
                EndedAt = start + duration,
                Origin = points[0],
                OriginAddress = from.Address,
                Destination = points[^1],
                DestinationAddress = to.Address,
                Length = length,
                EmissionsCo2 = Math.Round(length / 1000 * 0.12, 1),
                TripType = Enum.Parse<TripType>(r[7]!.ToString()),
                Comment = r[8]!.ToString(),
                Expenses = r.Count > 9
                    ? r[9]!.AsArray().Select(e => new TripExpenseResponse { ExpenseId = Guid.NewGuid(), Title = e![0]!.ToString(), Amount = (double)e[1]! }).ToList()
                    : []
            });
        }
    }

    // Great-circle distance in metres between two lon/lat points.
    private static double Distance(Point a, Point b)
    {
        double Rad(double d) => d * Math.PI / 180;
        var h = Math.Pow(Math.Sin(Rad(b.Y - a.Y) / 2), 2) + Math.Cos(Rad(a.Y)) * Math.Cos(Rad(b.Y)) * Math.Pow(Math.Sin(Rad(b.X - a.X) / 2), 2);
        return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
    }
}
