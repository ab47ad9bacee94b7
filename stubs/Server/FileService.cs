// Stand-in for the Morema file service: uploaded files are kept in memory per resource.
using System.Collections.Concurrent;

namespace Morema.Stubs.Server;

/// <summary>
/// Upload, download and delete under /api/resources/{resourceId}/files, the paths the client's
/// FileService uses.
/// </summary>
public static class FileService
{
    private record StoredFile(Guid ResourceId, string Name, string ContentType, byte[] Content);

    private static readonly ConcurrentDictionary<Guid, StoredFile> Files = new();

    public static void MapFileService(this WebApplication app)
    {
        var files = app.MapGroup("/api/resources/{resourceId:guid}/files").RequireUser();

        // Answers the new file's id as a JSON string.
        files.MapPost("", async (Guid resourceId, IFormFile file) =>
        {
            using var content = new MemoryStream();
            await file.CopyToAsync(content);
            var id = Guid.NewGuid();
            Files[id] = new StoredFile(resourceId, file.FileName, file.ContentType is { Length: > 0 } type ? type : "application/octet-stream", content.ToArray());
            return Results.Json(id.ToString());
        }).DisableAntiforgery();

        files.MapGet("{fileId:guid}", (Guid resourceId, Guid fileId) =>
            Files.TryGetValue(fileId, out var f) && f.ResourceId == resourceId ? Results.File(f.Content, f.ContentType, f.Name) : Results.NotFound());

        files.MapDelete("{fileId:guid}", (Guid resourceId, Guid fileId) =>
            Files.TryGetValue(fileId, out var f) && f.ResourceId == resourceId && Files.TryRemove(fileId, out _) ? Results.NoContent() : Results.NotFound());
    }
}
