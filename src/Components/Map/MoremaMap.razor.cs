/*
 * Wraps a BaseMap and draws one data layer on it from DataSource once the map reports that it has
 * rendered. BaseMap's OnRendered callback runs LoadDataAsync. That method waits until no map layer
 * is busy, adds a line, point or polygon layer chosen by LayerType, waits again, and then raises
 * OnDataLoaded. Before the layer is added, the nested point lists are converted to MPoint values
 * with X and Y taken as they are.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BruTile.Predefined;
using Mapsui;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using NetTopologySuite.Geometries;
using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Web.Morema.Client.Components.Map;

public class MoremaMap : ComponentBase
{
    private BaseMap Map { get; set; }
    [Inject] private ILogger<MoremaMap> Logger { get; set; }

    /// <summary>
    /// Line, route and point layers use only the first inner list; polygons use every inner list.
    /// </summary>
    [Parameter]
    public List<List<Point>> DataSource { get; set; }
    [Parameter]
    public bool OverwriteExistingLayer { get; set; }
    [Parameter]
    public LayerType LayerType { get; set; }
    [Parameter]
    public EventCallback OnDataLoaded { get; set; }

    /// <summary>
    /// Map must already be captured, which happens when BaseMap renders; the second wait lets the
    /// new layer finish before OnDataLoaded fires.
    /// </summary>
    public async Task LoadDataAsync()
    {
        Logger.LogInformation("Map render completed.");
        await WaitForMapToRender();
        LoadRouteData();
        await WaitForMapToRender();
        await OnDataLoaded.InvokeAsync();
    }

    /// <summary>
    /// Polls every 100 ms until no layer of the underlying map reports Busy, with no time limit.
    /// </summary>
    private async Task WaitForMapToRender()
    {
        while (Map.MapControl.Map.Layers.Any(x => x.Busy))
        {
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// LoadRouteData passes DataSource itself, so the null check and the conversion see the same
    /// list. A null list is logged and then raises ArgumentNullException.
    /// </summary>
    private List<List<MPoint>> FormatDataSourceForPolygons(List<List<Point>> dataSource)
    {
        if (dataSource != null) 
            return DataSource.Select(x => x.Select(y => new MPoint(y.X, y.Y)).ToList()).ToList();
        Logger.LogWarning("datasource is null");
        throw new ArgumentNullException(nameof(dataSource));
    }

    /// <summary>
    /// Only the first inner list is converted; an empty outer list makes the index throw.
    /// </summary>
    private List<MPoint> FormatDataSourceForPoints(List<List<Point>> dataSource)
    {
        if (dataSource != null) 
            return DataSource[0].Select(x => new MPoint(x.X, x.Y)).ToList();
        Logger.LogWarning("datasource is null");
        throw new ArgumentNullException(nameof(dataSource));
    }
    
    private List<MPoint> FormatDataSourceForLines(List<List<Point>> dataSource)
    {
        if (dataSource != null)
            return DataSource[0].Select(x => new MPoint(x.X, x.Y)).ToList();
        Logger.LogWarning("datasource is null");
        throw new ArgumentNullException(nameof(dataSource));
    }

    /// <summary>
    /// Line and Route share the line-string layer; any other unhandled LayerType throws
    /// InvalidDataException.
    /// </summary>
    public void LoadRouteData()
    {
        switch (LayerType)
        {
            case LayerType.Line:
            case LayerType.Route:
                var formatDataSourceForLines = FormatDataSourceForLines(DataSource);
                Map.AddLineStringLayer(formatDataSourceForLines, OverwriteExistingLayer);
                break;
            case LayerType.Point:
                var formatDataSourceForPoints = FormatDataSourceForPoints(DataSource);
                Map.AddPointLayer(formatDataSourceForPoints, OverwriteExistingLayer);
                break;
            case LayerType.Polygon:
                var formatDataSourceForPolygons = FormatDataSourceForPolygons(DataSource);
                Map.AddPolygonLayer(formatDataSourceForPolygons, OverwriteExistingLayer);
                break;
            default:
                throw new InvalidDataException("LayerType does not exist");
        }
    }

    /// <summary>
    /// The only child is BaseMap; its OnRendered callback starts LoadDataAsync, and the reference
    /// capture supplies Map.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BaseMap>(0);
        builder.AddComponentParameter(1, "OnRendered", EventCallback.Factory.Create(this, LoadDataAsync));
        builder.AddComponentReferenceCapture(2, value => Map = (BaseMap)value);
        builder.CloseComponent();
    }
}
