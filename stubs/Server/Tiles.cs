// Stand-in for the map's tile servers (tile.openstreetmap.org and Bing's t0-t7.tiles.virtualearth.net),
// which cannot be reached here: every tile is one blank image, so the base layer finishes loading.
namespace Morema.Stubs.Server;

/// <summary>
/// GET /{z}/{x}/{y}.png on tile.openstreetmap.org and /tiles/{quadkey}.jpeg on *.tiles.virtualearth.net,
/// matched by the request's host, open to any origin.
/// </summary>
public static class Tiles
{
    // A transparent PNG of one pixel.
    private static readonly byte[] BlankTile = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

    public static void MapTiles(this WebApplication app)
    {
        app.MapGet("/{z:int}/{x:int}/{y:int}.png", () => Results.File(BlankTile, "image/png"))
            .RequireHost("tile.openstreetmap.org").RequireCors("any");
        app.MapGet("/tiles/{quadkey}", () => Results.File(BlankTile, "image/png"))
            .RequireHost("*.tiles.virtualearth.net").RequireCors("any");
    }
}
