/*
 * Removes one value from the parent's filter list in place, then reports the changed list and the
 * removed value back through the callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Pelravel.Web.Morema.Client.Components.Map.MapSettings;

public partial class ActiveFilterItem : ComponentBase
{
    [Parameter]
    public EventCallback<(List<string> ActiveFilterItems, string Removed)> OnSourceRemoved { get; set; }

    [Parameter]
    public List<string> ActiveFilterItems { get; set; } = new();

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    private async Task RemoveDatasource(string city)
    {
        // Only the first matching entry goes, and a value not in the list still fires the
        // callback.
        ActiveFilterItems.Remove(city);
        await OnSourceRemoved.InvokeAsync((ActiveFilterItems,city));        
    }
}
