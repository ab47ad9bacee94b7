using AutoInterfaceAttributes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelravel.Web.Morema.Client.Services;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Navigations;

namespace Pelravel.Web.Morema.Client.Components.Tabs;

/// <summary>
/// Represents a custom tab container component for Morema application.
/// Represents a tabbed interface component that supports multiple tabs and their associated content.
/// </summary>
[AutoInterface(Inheritance = [typeof(ComponentBase)])]
public class MoremaTabs : ComponentBase
{
    /// <summary>
    /// Counts first renders of tab items; compared with TabItems.Count to find when all tabs are
    /// ready.
    /// </summary>
    private int _renderedTabsCount;

    /// <summary>
    /// Gets or sets the child content for the component.
    /// </summary>
    [Parameter]
    public RenderFragment ChildContent { get; set; }

    /// <summary>
    /// Gets or sets the service used for localization.
    /// </summary>
    [Inject]
    private ILocalizationService LocalizationService { get; set; } = default!;

    /// <summary>
    /// Gets or sets the instance of the NavigationManager service.
    /// </summary>
    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    /// <summary>
    /// Gets or sets the instance of the SfTab component.
    /// </summary>
    public SfTab SfTab { get; set; } = default!;

    /// <summary>
    /// Gets or sets the list of Morema tab items.
    /// </summary>
    public List<MoremaTabItem> TabItems { get; set; } = new List<MoremaTabItem>();

    /// <summary>
    /// Gets or sets the target tab title.
    /// </summary>
    /// <remarks>
    /// This property represents the title of the target tab. The target tab is activated
    /// once all tab items have been rendered.
    /// </remarks>
    public string TargetTabTitle { get; set; } = default!;

    /// <summary>
    /// Renders the tab strip with the registered tab items and cascades this container to its children.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Syncfusion.Blazor.Navigations.SfTab>(0);
        builder.AddComponentParameter(1, "CssClass", "background-tab-header e-background");
        builder.AddComponentParameter(2, "ID", "Tab");
        // Persistence keeps the selected tab across reloads under the fixed ID "Tab", so two
        // containers on one page share it.
        builder.AddComponentParameter(3, "EnablePersistence", true);
        builder.AddComponentParameter(4, "SelectedItemChanged", EventCallback.Factory.Create<int>(this, SelectedItemChanged));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(tabBuilder =>
        {
            tabBuilder.OpenComponent<Syncfusion.Blazor.Navigations.TabItems>(6);
            tabBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(itemsBuilder =>
            {
                // Tabs follow the order in which items registered through AddTabItem.
                foreach (var tab in TabItems)
                {
                    itemsBuilder.OpenComponent<TabItem>(8);
                    itemsBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(headerBuilder =>
                    {
                        headerBuilder.OpenComponent<TabHeader>(10);
                        headerBuilder.AddComponentParameter(11, "Text", tab.Title);
                        headerBuilder.CloseComponent();
                    }));
                    itemsBuilder.AddAttribute(12, "ContentTemplate", (RenderFragment)(contentBuilder =>
                    {
                        contentBuilder.AddContent(13, tab.Content);
                    }));
                    itemsBuilder.CloseComponent();
                }
            }));
            tabBuilder.CloseComponent();

            tabBuilder.OpenComponent<TabAnimationSettings>(15);
            tabBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(animationBuilder =>
            {
                animationBuilder.OpenComponent<TabAnimationNext>(17);
                animationBuilder.AddComponentParameter(18, "Effect", AnimationEffect.None);
                animationBuilder.CloseComponent();

                animationBuilder.OpenComponent<TabAnimationPrevious>(20);
                animationBuilder.AddComponentParameter(21, "Effect", AnimationEffect.None);
                animationBuilder.CloseComponent();
            }));
            tabBuilder.CloseComponent();
        }));
        // The reference is needed to set SelectedItem and look up tab headers by index.
        builder.AddComponentReferenceCapture(22, value => SfTab = (Syncfusion.Blazor.Navigations.SfTab)value);
        builder.CloseComponent();

        // The cascade is fixed, so children get this container once and are not re-rendered when
        // it changes.
        builder.OpenComponent<CascadingValue<MoremaTabs>>(24);
        builder.AddComponentParameter(25, "Value", this);
        builder.AddComponentParameter(26, "IsFixed", true);
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(cascadeBuilder =>
        {
            cascadeBuilder.AddContent(28, ChildContent);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds a Morema tab item to the collection.
    /// </summary>
    /// <param name="item">The Morema tab item to add.</param>
    public void AddTabItem(MoremaTabItem item)
    {
        TabItems.Add(item);
        // Items register while the container's children render, so the strip renders again.
        StateHasChanged();
    }

    /// <summary>
    /// Selects the specified tab item in the SfTab.
    /// </summary>
    /// <param name="item">The tab item to select.</param>
    private void SelectTab(MoremaTabItem item)
    {
        ActivateTabByTitle(item.Title);
    }

    /// <summary>
    /// Notifies that a tab has been rendered and activates the target tab if necessary.
    /// </summary>
    public void NotifyTabRendered()
    {
        _renderedTabsCount++;
        // Runs once, when the last registered tab reports and the target is among the tabs (a tab
        // the page adds later, like the trip log, may be the target).
        if (_renderedTabsCount == this.TabItems.Count && ActivateTabByTitle(TargetTabTitle))
        {
            TargetTabTitle = null!;
            // Drops the last path segment, which holds the tab name, so "/resource/5/Files"
            // becomes "/resource/5".
            var uriParts = NavigationManager.Uri.Split('/').ToList();
            uriParts.RemoveAt(uriParts.Count - 1);
            var newPath = string.Join('/', uriParts);
            // Navigates without a forced reload, so the page stays and only the address changes.
            NavigationManager.NavigateTo(newPath, false);
        }
    }

    /// <summary>
    /// The method ActivateTabByTitle takes a string parameter title and finds its index in the TabItems collection.
    /// After finding the index of the tab, the method sets the SelectedItem property of the SfTab object to the index of the found tab,
    /// effectively activating that tab in the UI.
    /// </summary>
    /// <param name="title">The title of the tab to activate.</param>
    /// <returns>Whether a tab was activated.</returns>
    /// <remarks>
    /// If the title is not empty and matches a tab title, the SfTab's SelectedItem property will be set to the corresponding index,
    /// and the UI will be updated.
    /// </remarks>
    private bool ActivateTabByTitle(string title)
    {
        if (!string.IsNullOrEmpty(title))
        {
            // The given title is localized first and compared without case, since items show
            // localized titles.
            var indexOfTab = TabItems.FindIndex(t => t.Title.Equals((string)LocalizationService[title], StringComparison.OrdinalIgnoreCase));
            // An unknown title leaves the current selection unchanged.
            if (indexOfTab >= 0)
            {
                SfTab.SelectedItem = indexOfTab;
                StateHasChanged();
                return true;
            }
               
        }
        return false;
    }

    private async Task SelectedItemChanged(int index)
    {
        // The header text of the clicked tab is used to find the matching item; with duplicate
        // titles the first wins.
        var currentTab = SfTab.GetTabItemByIndex(index);
        var actualTab = TabItems.FirstOrDefault(x => x.Title == currentTab.Header.Text);

        if (actualTab is not null)
        {
            // The callback runs only when a registered item matches the header.
            await SelectedItemCallback.InvokeAsync(actualTab);
        }
    }
    
    [Parameter]
    public EventCallback<MoremaTabItem> SelectedItemCallback { get; set; }
}
