// Shared fixture of the end-to-end tests: the stand-in server, Debian's chromium pointed at it,
// and one page whose user is signed in.
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Microsoft.Playwright;

namespace Morema.E2E;

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<App>;

/// <summary>
/// Starts the stand-in server once, signs the test user in and keeps the page, its console log
/// and the last bearer token the client sent.
/// </summary>
public sealed class App : IAsyncLifetime
{
    public const string Origin = "https://localhost:5101";
    private Process? _server;
    private IPlaywright? _playwright;
    private IBrowser? _browser;

    public IPage Page { get; private set; } = default!;

    /// <summary>Every console line and page error since the start, as "type: text".</summary>
    public List<string> Console { get; } = [];

    public string? Token { get; private set; }

    public HttpClient Http { get; } = new(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true }) { BaseAddress = new Uri(Origin) };

    public async Task InitializeAsync()
    {
        var server = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "server-path.txt")).Trim();
        async Task<bool> Answers()
        {
            try { return (await Http.GetAsync("/")).IsSuccessStatusCode; }
            catch (HttpRequestException) { return false; }
        }
        Assert.False(await Answers(), $"{Origin} is taken by another process.");
        _server = Process.Start("dotnet", [server, "--urls", Origin]);
        for (var i = 0; i < 120 && !await Answers(); i++)
            await Task.Delay(500);

        Assertions.SetDefaultExpectTimeout(15000);
        _playwright = await Playwright.CreateAsync();
        _browser = await _playwright.Chromium.LaunchAsync(new()
        {
            ExecutablePath = "/usr/bin/chromium",
            Headless = true,
            Args = ["--no-sandbox", "--disable-gpu", "--ignore-certificate-errors", "--disable-background-networking",
                "--disable-component-update", "--disable-sync", "--no-first-run",
                "--host-resolver-rules=MAP api.dataforsyningen.dk 127.0.0.1:5101, MAP login.microsoftonline.com 127.0.0.1:5101, MAP tile.openstreetmap.org 127.0.0.1:5101, MAP *.tiles.virtualearth.net 127.0.0.1:5101"]
        });
        var context = await _browser.NewContextAsync(new() { BaseURL = Origin, IgnoreHTTPSErrors = true, AcceptDownloads = true, ViewportSize = new() { Width = 1400, Height = 900 } });
        context.Request += (_, r) =>
        {
            if (r.Url.StartsWith(Origin) && r.Headers.TryGetValue("authorization", out var auth))
                Token = auth[7..];
        };
        // The trip export prints; here a print is only logged.
        await context.AddInitScriptAsync("window.print = () => console.log('window.print')");
        Page = await context.NewPageAsync();
        Page.Console += (_, m) => { lock (Console) Console.Add($"{m.Type}: {m.Text}{(m.Type == "error" ? " @ " + m.Location : "")}"); };
        Page.PageError += (_, e) => { lock (Console) Console.Add($"pageerror: {e}"); };
        await Page.GotoAsync("/resources");
        await Page.WaitForURLAsync("**/resources", new() { Timeout = 60000 });
        await Page.Locator(Initials).WaitForAsync();
    }

    /// <summary>The user's initials in the desktop menu, shown once the shell is up.</summary>
    public const string Initials = "#primary-menu #navbar-primary-item-usermenu-initials";

    /// <summary>Loads the app at <paramref name="path"/> and waits for its shell.</summary>
    public async Task<IPage> Open(string path)
    {
        await Page.GotoAsync(path);
        await Page.Locator(Initials).WaitForAsync();
        return Page;
    }

    /// <summary>Waits until a console line since <paramref name="mark"/> contains <paramref name="text"/>.</summary>
    public async Task WaitForLog(int mark, string text)
    {
        for (var i = 0; i < 150; i++, await Task.Delay(100))
            lock (Console)
                if (Console.Skip(mark).Any(l => l.Contains(text)))
                    return;
        Assert.Fail($"No console line with \"{text}\".");
    }

    /// <summary>The console errors since <paramref name="mark"/> (a count of <see cref="Console"/>).</summary>
    public List<string> ErrorsSince(int mark)
    {
        lock (Console)
            return Console.Skip(mark).Where(l => l.StartsWith("error") || l.StartsWith("pageerror")).ToList();
    }

    /// <summary>A GET of the stand-in server's API with the client's token.</summary>
    public async Task<JsonNode> Get(string path) => JsonNode.Parse(await Send(HttpMethod.Get, path))!;

    /// <summary>GETs <paramref name="path"/> until <paramref name="done"/> holds (5 s at most) and gives the last answer.</summary>
    public async Task<JsonNode> GetWhen(string path, Func<JsonNode, bool> done)
    {
        var node = await Get(path);
        for (var i = 0; i < 50 && !done(node); i++)
        {
            await Task.Delay(100);
            node = await Get(path);
        }
        return node;
    }

    /// <summary>Saves the user's settings of <paramref name="type"/> on the stand-in server.</summary>
    public Task Put(string type, JsonNode settings) => Send(HttpMethod.Put, "api/configuration/settings/" + type, settings);

    private async Task<string> Send(HttpMethod method, string path, JsonNode? body = null)
    {
        using var request = new HttpRequestMessage(method, path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
        if (body is not null)
            request.Content = new StringContent(body.ToJsonString(), System.Text.Encoding.UTF8, "application/json");
        using var response = await Http.SendAsync(request);
        return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
    }

    public async Task DisposeAsync()
    {
        File.WriteAllLines(Path.Combine(AppContext.BaseDirectory, "console.log"), Console);
        if (_browser is not null)
            await _browser.DisposeAsync();
        _playwright?.Dispose();
        _server?.Kill(true);
        _server?.Dispose();
    }
}
