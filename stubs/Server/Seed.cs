// Stand-in for the Morema backend's storage: reads the seed files in Data/ into memory.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Morema.Stubs.Server;

/// <summary>
/// Loads a seed file (JSON with comments) from Data/ beside the server's assembly.
/// </summary>
public static class Seed
{
    public static JsonNode Load(string file) =>
        JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file)),
            documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip })!;

    public static T Load<T>(string file, JsonSerializerOptions options) => Load(file).Deserialize<T>(options)!;
}
