// Stand-in for Syncfusion.Blazor.Navigations: tab items and headers, breadcrumb items and the toolbar click
// arguments, written from the client's calls. Not Syncfusion's code.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Stubs.Blazor.Sf;

namespace Syncfusion.Blazor.Navigations;

public enum SidebarPosition { Left, Right }
public enum SidebarType { Over }

public class ClickEventArgs
{
    public ItemModel Item { get; set; } = new();
}

/// <summary>A toolbar item; the grid's ids end in "_" and the item's name in lower case.</summary>
public class ItemModel
{
    public string Id { get; set; } = string.Empty;
}

/// <summary>Holds the TabItem children of an SfTab.</summary>
public class TabItems : Holder { }

/// <summary>One tab: registers with its SfTab, which shows its header and content.</summary>
public class TabItem : BaseComponent, IDisposable
{
    [CascadingParameter] internal SfTab? Tab { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public RenderFragment? ContentTemplate { get; set; }

    public TabHeader? Header { get; internal set; }

    protected override void OnInitialized()
    {
        Tab?.Items.Add(this);
        Tab?.Changed();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<TabItem>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", ChildContent);
        builder.CloseComponent();
    }

    public void Dispose()
    {
        if (Tab?.Items.Remove(this) == true) Tab.Changed();
    }
}

public class TabHeader : BaseComponent
{
    [CascadingParameter] private TabItem? Item { get; set; }
    [Parameter] public string? Text { get; set; }

    private string? _shown;

    protected override void OnParametersSet()
    {
        if (Item is null || (Item.Header == this && _shown == Text)) return;
        (Item.Header, _shown) = (this, Text);
        Item.Tab?.Changed();
    }
}

/// <summary>Animation options; the stand-in switches tabs without animation.</summary>
public class TabAnimationSettings : Holder { }

public class TabAnimationNext : BaseComponent
{
    [Parameter] public AnimationEffect Effect { get; set; }
}

public class TabAnimationPrevious : TabAnimationNext { }

/// <summary>Holds the BreadcrumbItem children of an SfBreadcrumb.</summary>
public class BreadcrumbItems : Holder { }

/// <summary>One breadcrumb: registers with its SfBreadcrumb, which renders it.</summary>
public class BreadcrumbItem : BaseComponent, IDisposable
{
    [CascadingParameter] private SfBreadcrumb? Breadcrumb { get; set; }
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? Url { get; set; }

    private (string?, string?) _shown;

    protected override void OnInitialized() => Breadcrumb?.Items.Add(this);

    protected override void OnParametersSet()
    {
        if (_shown == (Text, Url)) return;
        _shown = (Text, Url);
        Breadcrumb?.Changed();
    }

    public void Dispose()
    {
        if (Breadcrumb?.Items.Remove(this) == true) Breadcrumb.Changed();
    }
}
