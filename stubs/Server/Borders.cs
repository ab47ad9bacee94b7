// Stand-in for the municipality border service (api.dataforsyningen.dk/kommuner): each
// municipality of Data/municipalities.json gets a plain square border around its centre.
namespace Morema.Stubs.Server;

/// <summary>
/// GET /kommuner?navn=…&amp;format=geojson, open to any origin.
/// </summary>
public static class Borders
{
    public static void MapBorders(this WebApplication app)
    {
        // Each entry is [code, name, centre longitude, centre latitude].
        var municipalities = Seed.Load("municipalities.json").AsArray()
            .Select(m => (Code: m![0]!.ToString(), Name: m[1]!.ToString(), X: (double)m[2]!, Y: (double)m[3]!)).ToList();

        app.MapGet("/kommuner", (string? navn, string? format) =>
        {
            var found = municipalities.Where(m => navn is null || m.Name.Equals(navn, StringComparison.OrdinalIgnoreCase))
                .Select(m => (m, Properties: new { kode = m.Code, navn = m.Name, visueltcenter_x = m.X, visueltcenter_y = m.Y }));
            if (format != "geojson")
                return Results.Json(found.Select(f => f.Properties));

            return Results.Json(new
            {
                type = "FeatureCollection",
                features = found.Select(f => new
                {
                    type = "Feature",
                    properties = f.Properties,
                    geometry = new
                    {
                        type = "Polygon",
                        coordinates = new[] { new[] { (-1, -1), (1, -1), (1, 1), (-1, 1), (-1, -1) }.Select(c => new[] { f.m.X + c.Item1 * 0.08, f.m.Y + c.Item2 * 0.05 }) }
                    }
                })
            });
        }).RequireCors("any");
    }
}
