/*
 * Keeps a Mapsui layer of resource pins, keyed by resource Id. UpdateMap turns each incoming
 * position into a CustomPointFeature. A known Id refreshes the stored feature in place: its
 * fields, its response, its callout invalidation and its point. A new Id gets its fields filled
 * in, gets styles from the map service, and is added. DataChanged is raised once after the whole
 * list has been processed. Features whose Id is missing from a later list stay in the dictionary.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using BruTile;
using Mapsui;
using Mapsui.Animations;
using Mapsui.Fetcher;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Styles;
using Mapsui.Utilities;
using Mapsui.Widgets.ButtonWidgets;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Web.Morema.Client.Components.Map;

public class CustomPointLayer : ILayer, IAnimatable, INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Feature key for the field dictionary shown in the callout. The populate methods and
    /// UpdateFeature write to it.
    /// </summary>
    private const string calloutContentKey = "MapDetailViewContent";
    /// <summary>
    /// Shared by all instances and advanced only through NextId, so the first layer gets Id 1.
    /// </summary>
    private static int _instanceCounter;
    private readonly IMapService mapService;

    private bool _busy;
    private bool _disposed;
    private bool _enabled;
    private MRect _extent;
    private double _maxVisible;
    private double _minVisible;
    private string _name;
    private double _opacity;
    private IStyle _style;
    private object _tag;

    /// <summary>
    /// Keyed by ResourcePositionResponse.Id. UpdateMap uses this key to choose between update and
    /// insert.
    /// </summary>
    private ConcurrentDictionary<Guid, CustomPointFeature> _features =
        new ConcurrentDictionary<Guid, CustomPointFeature>();

    /// <summary>
    /// Polled by UpdateAnimations.
    /// </summary>
    public List<Func<bool>> Animations { get; } = [];

    
    public HyperlinkWidget Attribution { get; set; } = new HyperlinkWidget();
    public string? CustomLayerRendererName { get; set; }
    public virtual bool Busy
    {
        get => _busy;
        set
        {
            if (_busy == value) return;
            _busy = value;
            OnPropertyChanged(nameof(Busy));
        }
    }

    public bool Enabled
    {
        get => _enabled;
        set
        {
            if (_enabled == value) return;
            _enabled = value;
            OnPropertyChanged(nameof(Enabled));
        }
    }

    public virtual MRect? Extent
    {
        get => _extent;
        protected set
        {
            if (_extent == value) return;
            _extent = value;
            OnPropertyChanged(nameof(Extent));
        }
    }

    /// <summary>
    /// The comparison is by reference, so replacing the dictionary with the same instance raises
    /// nothing.
    /// </summary>
    public ConcurrentDictionary<Guid, CustomPointFeature> Features
    {
        get => _features;
        set
        {
            if (_features != value)
            {
                _features = value;
                OnPropertyChanged(nameof(Features));
            }
        }
    }
    
    public int Id { get; }

    public bool IsMapInfoLayer { get; set; }

    /// <summary>
    /// Equals on boxed doubles treats NaN as equal to NaN, so setting NaN twice raises the event
    /// only once.
    /// </summary>
    public double MaxVisible
    {
        get => _maxVisible;
        set
        {
            if (Equals(_maxVisible, value)) return;
            _maxVisible = value;
            OnPropertyChanged(nameof(MaxVisible));
        }
    }

    public double MinVisible
    {
        get => _minVisible;
        set
        {
            if (Equals(_minVisible, value)) return;
            _minVisible = value;
            OnPropertyChanged(nameof(MinVisible));
        }
    }

    public string Name
    {
        get => _name;
        set
        {
            if (_name == value) return;
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    public double Opacity
    {
        get => _opacity;
        set
        {
            if (Equals(_opacity, value)) return;
            _opacity = value;
            OnPropertyChanged(nameof(Opacity));
        }
    }

    /// <summary>
    /// The default returns the features unchanged, in dictionary order.
    /// </summary>
    public Func<IEnumerable<IFeature>, IEnumerable<IFeature>> SortFeatures { get; set; } = features => features;

    public IStyle Style
    {
        get => _style;
        set
        {
            if (_style == value) return;
            _style = value;
            OnPropertyChanged(nameof(Style));
        }
    }

    public object Tag
    {
        get => _tag;
        set
        {
            if (_tag == value) return;
            _tag = value;
            OnPropertyChanged(nameof(Tag));
        }
    }
    
    public virtual IReadOnlyList<double> Resolutions { get; } = [];

    /// <summary>
    /// The defaults make the layer visible at every resolution and fully opaque. Name is set on the
    /// field, so it raises no PropertyChanged. Style starts null, so its first assignment does
    /// raise one.
    /// </summary>
    public CustomPointLayer(IMapService mapService)
    {
        this.mapService = mapService;
        _name = "Pins";
        Style = new VectorStyle();
        Enabled = true;
        MinVisible = 0;
        MaxVisible = double.MaxValue;
        Opacity = 1;
        Id = NextId();
    }

    HyperlinkWidget ILayer.Attribution => Attribution;

    public CustomPointLayer(string name, IMapService mapService) : this(mapService)
    {
        Name = name;
    }

    /// <summary>
    /// Passes false, so the features are cleared only by an explicit Dispose.
    /// </summary>
    ~CustomPointLayer()
    {
        Dispose(false);
    }

    /// <summary>
    /// Creates a unique layer id
    /// </summary>
    /// <returns>Unique id</returns>
    public static int NextId()
    {
        // Interlocked keeps Ids distinct even when layers are built on several threads at once.
        return Interlocked.Increment(ref _instanceCounter);
    }

    public void DataHasChanged()
    {
        // The event args carry the layer Name.
        DataChanged?.Invoke(this, new DataChangedEventArgs(Name));
    }

    public event DataChangedEventHandler? DataChanged;

    public event PropertyChangedEventHandler? PropertyChanged;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public IEnumerable<IFeature> GetFeatures(MRect box, double resolution)
    {
        // Box and resolution are ignored. Every stored feature is returned, whether or not it is
        // in view.
        return _features.Values.Cast<IFeature>();
    }

    public void OnDataChanged(DataChangedEventArgs args)
    {
        DataChanged?.Invoke(this, args);
    }

    public void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public override string ToString() => Name;

    /// <summary>
    /// Returns true if at least one animation returned true.
    /// </summary>
    public bool UpdateAnimations()
    {
        var result = false;
        // The foreach drives the whole sequence, so every animation runs each time, even after one
        // has returned true. For example, with results false, true, false, all three run and the
        // method returns true.
        foreach (var _ in Animations.Where(animation => animation()).Select(animation => new object()))
        {
            result = true;
        }

        return result;
    }

    public void UpdateMap(List<ResourcePositionResponse> resourcePositions)
    {
        // First we convert the incomming feature into custom features that hold the data we need
        var incommingFeatures = resourcePositions.Select(x => new CustomPointFeature(x)).ToList();

        // Divide the incomming features into existing and non existing
        // Updated and finish all cases that you find the features in the _features quickly
        foreach (var incommingFeature in incommingFeatures.ToList())
        {
            // If the list holds the same Id twice, the first copy is inserted and the second is
            // treated as an update of it.
            if (_features.TryGetValue(incommingFeature.ResourcePositionResponse.Id, out var existingFeature))
            {
                //This is an update of an existing feature.
                UpdateFeature(existingFeature, incommingFeature);
            }
            else
            {
                //This is a fresh new callout. It needs some setup before it can be added to the map.
                PopulateNewFeature(incommingFeature);
                // The map service builds the label and callout styles. This must happen before the
                // add so the feature never sits in the layer unstyled.
                SetupFeatureStyle(incommingFeature);
                _features.TryAdd(incommingFeature.ResourcePositionResponse.Id, incommingFeature);
            }
        }

        // Raised even for an empty list.
        DataHasChanged();
    }

    /// <summary>
    /// True only when an incoming feature has this key and its projected point is exactly (0, 0).
    /// SingleOrDefault throws if two incoming features share the Id.
    /// </summary>
    private static bool IsPositionZero(List<CustomPointFeature> incommingFeatures,
        KeyValuePair<Guid, CustomPointFeature> feature)
    {
        if (incommingFeatures.Exists(x => x?.ResourcePositionResponse.Id == feature.Key))
        {
            var incommingFeature = incommingFeatures.SingleOrDefault(x => x?.ResourcePositionResponse.Id == feature.Key);
            if (incommingFeature is not null)
            {
                var point = incommingFeature.Point;
                if (point is not null) 
                    return point is { X: 0, Y: 0 };
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// The response's own Fields dictionary is used, not a copy, so the "Name" entry is written
    /// into the response as well.
    /// </summary>
    private static void PopulateExistingFeature(CustomPointFeature existingFeature, CustomPointFeature incommingFeature)
    {
        Dictionary<string, string> fields = [];
        if (incommingFeature is { ResourcePositionResponse.Fields: not null })
        {
            fields = incommingFeature.ResourcePositionResponse.Fields;
        }

        // A null Name becomes an empty string here, while the "Name" key on the feature keeps the
        // raw value, null included.
        fields["Name"] = incommingFeature.ResourcePositionResponse.Name ?? string.Empty;

        existingFeature[calloutContentKey] = fields;
        existingFeature["Id"] = incommingFeature.ResourcePositionResponse.Id;
        existingFeature["Name"] = incommingFeature.ResourcePositionResponse.Name;
        existingFeature.ResourcePositionResponse = incommingFeature.ResourcePositionResponse;
    }

    /// <summary>
    /// Same as PopulateExistingFeature, but the response is already on the feature from its
    /// constructor.
    /// </summary>
    private static void PopulateNewFeature(CustomPointFeature feature)
    {
        Dictionary<string, string> fields = [];
        if (feature is { ResourcePositionResponse.Fields: not null })
        {
            fields = feature.ResourcePositionResponse.Fields;
        }

        fields["Name"] = feature.ResourcePositionResponse.Name ?? string.Empty;

        feature[calloutContentKey] = fields;
        feature["Id"] = feature.ResourcePositionResponse.Id;
        feature["Name"] = feature.ResourcePositionResponse.Name;
    }

    /// <summary>
    /// Marks the callout style as invalidated so it is drawn again with the new fields.
    /// SingleOrDefault throws if a feature carries more than one CustomCalloutStyle.
    /// </summary>
    private static void ShouldRender(CustomPointFeature currentFeature)
    {
        if (currentFeature.Styles
                .OfType<CustomCalloutStyle>()
                .SingleOrDefault() is { } calloutStyle)
            calloutStyle.Invalidated = true;
    }

    private static void UpdateFeature(CustomPointFeature existingFeature, CustomPointFeature incomingFeature)
    {
        // Set key in order to trigger EqualityComparer in renderer
        existingFeature[calloutContentKey] = new Dictionary<string, string>();

        // This replaces the empty dictionary set just above with the new fields.
        PopulateExistingFeature(existingFeature, incomingFeature);
        ShouldRender(existingFeature);

        // The point is moved last, after the content and the invalidation.
        UpdatePosition(existingFeature, incomingFeature);
    }

    /// <summary>
    /// Copies the coordinates into the existing Point object instead of replacing it. The incoming
    /// point is already in spherical mercator, so no further projection is needed.
    /// </summary>
    private static void UpdatePosition(CustomPointFeature existingFeature, CustomPointFeature incomingFeature)
    {
        existingFeature.Point.X = incomingFeature.Point.X;
        existingFeature.Point.Y = incomingFeature.Point.Y;
    }

    /// <summary>
    /// Replaces any existing styles. The label comes first and the callout second.
    /// </summary>
    private void SetupFeatureStyle(CustomPointFeature feature)
    {
        var calloutStyle = mapService.CreateCustomCalloutStyle(feature);
        LabelStyle labelStyle = mapService.CreatePinLabelStyle(feature);

        feature.Styles = new List<IStyle> { labelStyle, calloutStyle };
    }

    protected virtual void Dispose(bool disposing)
    {
        // _disposed makes repeated calls do nothing.
        if (_disposed) return;

        if (disposing)
        {
            _features.Clear();
        }

        _disposed = true;
    }
}
