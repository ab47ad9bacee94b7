using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Navigations;
using Microsoft.Extensions.Logging;
using Pelravel.Web.Morema.Client.Services;

namespace Pelravel.Web.Morema.Client.Components.Tabs;

/// <summary>
/// Represents a custom tab item component for Morema application.
/// </summary>
public class MoremaTabItem : BaseComponent
{
    /// <summary>
    /// Gets or sets the logger used for logging.
    /// </summary>
    [Inject]
    private ILogger<MoremaTabItem> Logger { get; set; } = default!;

    /// <summary>
    /// Gets or sets the title of the component.
    /// </summary>
    /// <remarks>
    /// The title property is used to set or retrieve the title of the component.
    /// If not specified, the default value is an empty string.
    /// </remarks>
    [Parameter]
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the parent Morema tab container.
    /// </summary>
    [CascadingParameter]
    public MoremaTabs ParentTab { get; set; } = default!;


    /// <summary>
    /// Gets or sets the child content for a Morema tab item.
    /// </summary>
    [Parameter]
    public RenderFragment ChildContent { get; set; } = default!;

    /// <summary>
    /// Gets the child content for the tab item.
    /// </summary>
    public RenderFragment Content { get => ChildContent; }


    /// <summary>
    /// Initializes the component by registering it with the parent tab container, or logs a warning if none is set.
    /// </summary>
    protected override void OnInitialized()
    {
        // Outside MoremaTabs the item only logs and is never registered, so it renders no tab.
        if (ParentTab == null)
        {
            Logger.LogWarning("Parent tab container is not set. MoremaTabItem cannot be set outside MoremaTabs component");
            return;
        }
        
        // Registration order sets the tab order and the index used for selection.
        ParentTab.AddTabItem(this);
    }

    /// <summary>
    /// Notifies the parent tab container that the tab has been rendered. This method is called after the component has been rendered.
    /// </summary>
    /// <param name="firstRender">A flag indicating whether the component is being rendered for the first time.</param>
    protected override void OnAfterRender(bool firstRender)
    {
        // Each item reports its first render once; the container counts these to know when all
        // tabs exist.
        if (firstRender && ParentTab != null)
        {
            ParentTab.NotifyTabRendered();
        }
    }
}
