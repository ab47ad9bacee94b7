/*
 * Shows a side panel with details for one map resource marker. A caller sets PositionResponse and
 * then calls InitializePopup, which clears the previous details, opens the panel through
 * JavaScript, and fetches the marker's details using the field keys from the user's dynamic
 * resource settings. IsDataReady and Info decide what the markup shows, and the close-button
 * handler is wired only after the data has loaded.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Models;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Settings;
using Pelravel.Web.Morema.Shared.Models;
using Pelravel.Web.Morema.Shared.Resources;

namespace Pelravel.Web.Morema.Client.Components.Map;

public partial class ResourceMarkerInfo : ComponentBase
{
    [EditorRequired]
    public ResourcePositionResponse PositionResponse { get; set; }

    #region Field Values

    [Inject]
    public IJSRuntime JSRuntime { get; set; }

    [Inject] public ILocalizationService LocalizationService { get; set; }

    private ResourceMarkerInfoModel Info { get; set; }
    #endregion

    [Inject] private ILogger<ResourceMarkerInfo> Logger { get; set; }


    [Inject]
    private IDynamicUserSettings<ResourceSettings> DynamicResourceSettings { get; set; }
    [Inject] public IResourceService ResourceService { get; set; }

    public bool IsDataReady { get; set; } = false;

    /// <summary>
    /// Special initialize that triggers the backend call to fetch all details
    /// </summary>
    public async Task InitializePopup()
    {
        // The fields reset before the render, so the panel shows the skeleton, not the last
        // marker's details, until the new ones arrive.
        IsDataReady = false;
        Info = null;
        this.StateHasChanged();

        //Display the Offcanvas
        await JSRuntime.InvokeVoidAsync("showCanvas");

        // With no position the panel stays open in its loading state and only an error is logged.
        if (PositionResponse == null)
        {
            Logger.LogError("Attempted to initialize pop up with no field values");
        }
        else
        {
            // The keys are read on each call, so a settings change applies to the next marker that
            // is opened.
            var resourceFieldKeys = DynamicResourceSettings.Value.ResourceFieldKeys;

            Info = await ResourceService.GetResourceMarker(PositionResponse.Id, resourceFieldKeys);
            IsDataReady = true;
            this.StateHasChanged();

            await JSRuntime.InvokeVoidAsync("setupCloseButtonEvent");
        }

        this.StateHasChanged();
    }
}
