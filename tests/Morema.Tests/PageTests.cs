using Bunit;
using Microsoft.AspNetCore.Components;
using Pelravel.Web.Morema.Client.Components.Map.MapSettings;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Client.Views.Pages.Resources;
using Xunit;

namespace Morema.Tests;

public class PageTests : BunitContext
{
    [Fact]
    public async Task The_tab_named_in_the_address_is_selected_by_its_text_and_left_out_of_the_address()
    {
        var id = Guid.NewGuid();
        this.AddClient(r => r switch
        {
            _ when r == $"GET /api/resources/{id}" => """{"resourceName":"Lift 3","tabs":[{"name":"general"},{"name":"details"},{"name":"service"}]}""",
            _ when r == $"GET /api/resources/{id}/model" => "Vehicle",
            "GET /api/configuration/localization/da-dk/morema.web" => """{"morema.web.general":"Generelt","morema.web.details":"Detaljer","morema.web.service":"Service"}""",
            _ when r.StartsWith("GET /api/configuration/localization/") => "{}",
            _ => null
        });
        await this.Get<ILocalizationService>().UpdateAsync("da-dk");
        var navigation = this.Get<NavigationManager>();
        navigation.NavigateTo($"/resources/{id}/details");

        var page = Render<Resource>(p => p.Add(x => x.ResourceId, id).Add(x => x.Tab, "details"));

        page.WaitForAssertion(() => Assert.Equal("Detaljer", page.Find(".nav-link.active").TextContent));
        Assert.Equal(["Generelt", "Detaljer", "Service", "triplog"], page.FindAll(".nav-link").Select(x => x.TextContent));
        Assert.Equal($"http://localhost/resources/{id}", navigation.Uri);
    }

    [Fact]
    public async Task A_municipality_is_fetched_once_until_it_is_removed_from_the_active_filters()
    {
        const string border = "GET https://api.dataforsyningen.dk/kommuner?navn=Aarhus&format=geojson";
        var api = this.AddClient(r => r == border ? """{"type":"FeatureCollection","features":[]}""" : null);
        var added = new List<(List<string> Filters, string Json, string? Name)>();
        var filters = Render<MapFilters>(p => p.Add(x => x.OnLayerAdded, e => added.Add(e)));

        await filters.InvokeAsync(() => filters.Instance.AddLayer("Aarhus"));
        await filters.InvokeAsync(() => filters.Instance.AddLayer("Aarhus"));
        Assert.Equal(("""{"type":"FeatureCollection","features":[]}""", "Aarhus"), (added.Single().Json, added.Single().Name));

        // ActiveFilterItem removes a filter from the list it was given.
        added[0].Filters.Remove("Aarhus");
        await filters.InvokeAsync(() => filters.Instance.AddLayer("Aarhus"));
        Assert.Equal(2, added.Count);
        Assert.Equal(2, api.Calls.Count(c => c.Request == border));
    }
}
