/*
 * Clears every filter at once by replacing its own list and signalling the parent, which gets no
 * payload and must reset its own state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Pelravel.Web.Morema.Client.Components.Map.MapSettings;

public partial class ActiveFilterItemSmall : ComponentBase
{
    [Parameter, EditorRequired]
    public required List<string> ActiveFilterItems { get; set; }

    [Parameter, EditorRequired]
    public required EventCallback OnSourcesRemoved { get; set; }

    private async Task RemoveAllDatasources()
    {
        // Reassigns rather than clears, so the parent's list object keeps its entries.
        ActiveFilterItems = new();      
        await OnSourcesRemoved.InvokeAsync();
    }

    #region Infrastructure - JS runtime
    /// JS runtime

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    #endregion

}
