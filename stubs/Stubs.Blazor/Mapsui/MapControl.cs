// Stand-in for Mapsui.Blazor's MapControl and MapControlComponent (Mapsui.UI.Blazor): it holds a real
// Mapsui Map and MapRenderer, but draws the point, line and polygon features of the map's layers as
// SVG (SvgMapRenderer) in the viewport's screen coordinates. It draws no tiles and calls no Skia code.
using Mapsui.Extensions;
using Mapsui.Layers;
using Mapsui.Manipulations;
using Mapsui.Rendering;
using Mapsui.Rendering.Skia;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Mapsui.UI.Blazor;

/// <summary>
/// Map view: sizes the map's navigator from its element, redraws when the map, its layers or the
/// viewport change, and raises the map's Info event on a click.
/// </summary>
public class MapControl : ComponentBase, IDisposable
{
    private static readonly SvgMapRenderer SvgRenderer = new();
    private readonly string _elementId = $"mapsui-{Guid.NewGuid():N}";
    private Map _map = default!;
    private MapRenderer? _renderer;
    private bool _rendered;
    private bool _dirty;
    private bool _pumping;
    private bool _disposed;

    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

    /// <summary>
    /// In the browser Mapsui's default renderer (used e.g. by RasterizingTileLayer) is the SVG one.
    /// </summary>
    static MapControl()
    {
        if (OperatingSystem.IsBrowser() && !DefaultRendererFactory.IsConfigured)
            DefaultRendererFactory.Create = () => new SvgMapRenderer();
    }

    public MapControl()
    {
        Map = new Map();
    }

    public Map Map
    {
        get => _map;
        set
        {
            if (_map != null)
            {
                _map.DataChanged -= Invalidate;
                _map.RefreshGraphicsRequest -= Invalidate;
                _map.Layers.Changed -= Invalidate;
                _map.Navigator.ViewportChanged -= Invalidate;
            }
            _map = value;
            _map.DataChanged += Invalidate;
            _map.RefreshGraphicsRequest += Invalidate;
            _map.Layers.Changed += Invalidate;
            _map.Navigator.ViewportChanged += Invalidate;
            Invalidate(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Created on first use; null in the browser, where SkiaSharp's native library is missing here
    /// (MapRenderer's type initializer fails there, and its half-made Skia objects end the runtime
    /// when finalized).
    /// </summary>
    public MapRenderer? Renderer => OperatingSystem.IsBrowser() ? null : _renderer ??= new MapRenderer();

    /// <summary>
    /// Gives the navigator the element's size once it has one; calls made before are then run.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        _rendered = true;
        for (var attempt = 0; attempt < 20 && !Map.Navigator.Viewport.HasSize(); attempt++)
        {
            var size = await JSRuntime.InvokeAsync<ContainerSize>("getContainerSize", _elementId);
            if (size?.Width > 0 && size.Height > 0)
            {
                Map.Navigator.SetSize(size.Width, size.Height);
                Map.OnViewportSizeInitialized();
            }
            else
            {
                await Task.Delay(100);
            }
        }
        Invalidate(this, EventArgs.Empty);
    }

    /// <summary>
    /// Re-renders, and keeps stepping the navigator's animations until they end.
    /// </summary>
    private async void Invalidate(object? sender, EventArgs e)
    {
        _dirty = true;
        if (_pumping || !_rendered || _disposed) return;
        _pumping = true;
        try
        {
            // Not inside the caller: SetSize raises ViewportChanged before its postponed calls
            // (the start view's animation) have run, and a step then would end that animation.
            await Task.Yield();
            while (_dirty && !_disposed)
            {
                _dirty = false;
                var animating = Map.Navigator.UpdateAnimations();
                await InvokeAsync(StateHasChanged);
                if (animating)
                {
                    _dirty = true;
                    await Task.Delay(16);
                }
            }
        }
        finally
        {
            _pumping = false;
        }
    }

    private void OnClick(MouseEventArgs e)
    {
        var screenPosition = new ScreenPosition(e.OffsetX, e.OffsetY);
        Map.OnMapInfo(new MapInfoEventArgs(screenPosition, Map.Navigator.Viewport.ScreenToWorld(screenPosition),
            GestureType.SingleTap, Map, GetMapInfo, (position, _, layers) => Task.FromResult(GetMapInfo(position, layers))));
    }

    private MapInfo GetMapInfo(ScreenPosition screenPosition, IEnumerable<ILayer> layers) =>
        SvgRenderer.GetMapInfo(screenPosition, Map.Navigator.Viewport, layers, Map.RenderService);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", _elementId);
        builder.AddAttribute(2, "style", "width:100%;height:100%;overflow:hidden");
        builder.OpenElement(3, "svg");
        builder.AddAttribute(4, "width", "100%");
        builder.AddAttribute(5, "height", "100%");
        builder.AddAttribute(6, "style", $"display:block;background:{SvgMapRenderer.ToCss(Map.BackColor)}");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        // Clicks go to the svg itself, so their offsets are in the viewport's screen coordinates.
        builder.OpenElement(8, "g");
        builder.AddAttribute(9, "style", "pointer-events:none");
        var viewport = Map.Navigator.Viewport;
        if (viewport.HasSize())
            builder.AddMarkupContent(10, SvgRenderer.ToSvg(viewport, Map.Layers));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    public void Dispose()
    {
        _disposed = true;
        Map.DataChanged -= Invalidate;
        Map.RefreshGraphicsRequest -= Invalidate;
        Map.Layers.Changed -= Invalidate;
        Map.Navigator.ViewportChanged -= Invalidate;
    }

    private sealed class ContainerSize
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }
}

/// <summary>
/// The component that pages open; it is the MapControl itself.
/// </summary>
public class MapControlComponent : MapControl
{
}
