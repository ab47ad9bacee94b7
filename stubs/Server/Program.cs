// Stand-in for the Morema backend: it hosts the client and serves the Morema Web API, the file
// service, the dynamic configuration API, the sign-in authority and the municipality borders from
// the seed files in Data/, kept in memory, and blank map tiles.
using System.Text.Json.Serialization;
using Morema.Stubs.Server;
using NetTopologySuite.IO.Converters;

// The content root is the build output, where appsettings.json and Data/ are copied, whatever
// directory the server is started from.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.WebHost.UseStaticWebAssets();
builder.Services.AddCors(o => o.AddPolicy("any", p => p.AllowAnyOrigin()));
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.Converters.Add(new GeoJsonConverterFactory());
    o.SerializerOptions.Converters.Add(new JsonStringEnumConverter());
});

var app = builder.Build();
app.UseCors();
app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.MapAuthority();
app.MapConfigurationApi();
app.MapMoremaApi();
app.MapFileService();
app.MapBorders();
app.MapTiles();
app.MapFallbackToFile("index.html");
app.Run();
