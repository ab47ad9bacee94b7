/*
 * Builds the Syncfusion grid column definitions for the trip log from the public properties of
 * TripViewModel, combined with per-user settings. GenerateColumnsModels initializes both settings
 * objects, reflects the properties into a name lookup and orders them with ColumnIndex so that
 * saved selections come first. It then turns each property into a GridColumn whose cell template
 * renders a component chosen by the property's type. Columns named in the saved selection are
 * shown and the rest are hidden, while id fields become hidden primary keys. Fixed-width action
 * columns are appended last according to feature flags, and SetVisibleColumnsAsync replaces the
 * saved selection that drives both order and visibility.
 */
namespace Pelravel.Web.Morema.Client.Components.Datagrid.GridColumnGenerator;

using System;
using System.Threading.Tasks;
using Services;
using Microsoft.AspNetCore.Components;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Models;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Settings;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CellTemplate.SimpleTypes;
using CellTemplate.ComplexTypes;
using Syncfusion.Blazor.Grids;
using Pelravel.Web.Morema.Shared.ViewModels;

public class TripLogColumnGridGenerator : IDataGridColumnGenerator
{
    private readonly ILocalizationService _localizationService;
    /// <summary>
    /// Its ColumnsSelected array decides both the position and the visibility of every data column.
    /// </summary>
    private readonly IDynamicUserSettings<TripLogDatagridSettings> _TripLogDatagridSettings;
    /// <summary>
    /// Flags that decide which action columns are appended after the data columns.
    /// </summary>
    private readonly IDynamicUserSettings<TripLogFeatureSettings> _TripLogFeatureSettings;

    public TripLogColumnGridGenerator(ILocalizationService localizationService, IDynamicUserSettings<TripLogDatagridSettings> TripLogDatagridSettings,
        IDynamicUserSettings<TripLogFeatureSettings> TripLogFeatureSettings)
    {
        _localizationService = localizationService;
        _TripLogDatagridSettings = TripLogDatagridSettings;
        _TripLogFeatureSettings = TripLogFeatureSettings;
    }

    public async Task<List<GridColumn>> GenerateColumnsModels()
    {
        // Both settings are initialized before Value is read; CreateGridModel and
        // ConfigureActionColumns read Value without initializing, so they depend on this call
        // running first.
        await _TripLogDatagridSettings.PerformInitializationAsync();
        await _TripLogFeatureSettings.PerformInitializationAsync();

        var result = new List<GridColumn>();

        // The new instance is used only for its runtime type; GetDataTypes keys every public
        // property by its exact name.
        var props = GetDataTypes(new TripViewModel());

        var columnIndex = ColumnIndex(props, _TripLogDatagridSettings.Value.ColumnsSelected);

        foreach (var column in columnIndex)
        {
            // Matching ignores case. The feature flags may still add separate columns with Field
            // "Expenses" and "Attachments" after this loop, while origin and destination get no
            // column at all.
            if (column.Key.Equals("attachments", StringComparison.OrdinalIgnoreCase) || column.Key.Equals("expenses", StringComparison.OrdinalIgnoreCase) ||
                column.Key.Equals("origin", StringComparison.OrdinalIgnoreCase) || column.Key.Equals("destination", StringComparison.OrdinalIgnoreCase))
                continue; // Skip these columns as they are not relevant for the trip log grid

            // The lookup cannot miss, because ColumnIndex only returns names taken from props.
            result.Add(CreateGridModel(props[column.Key], column.Value));
        }

        // Action columns always come after all data columns, in the order Expenses, Attachments,
        // TripRoute, Comment, each only when its flag is set.
        ConfigureActionColumns(result, _TripLogFeatureSettings.Value);
        return result;
    }

    /// <summary>
    /// Every action column has an empty header and a width of 28, is centered, cannot be reordered,
    /// and is kept out of the column chooser and column menu.
    /// </summary>
    private static void ConfigureActionColumns(List<GridColumn> result, TripLogFeatureSettings feature)
    {
        if (feature.Expenses)
        {
            result.Add(new GridColumn
            {
                Field = "Expenses",
                HeaderText = "",
                Template = CreateExpenseRenderFragment("resources", "id"),
                Width = "28",
                TextAlign = TextAlign.Center,
                HeaderTextAlign = TextAlign.Center,
                AllowReordering = false,
                ShowInColumnChooser = false,
                ShowColumnMenu = false
            });
        }
        if (feature.Attachments)
        {
            result.Add(new GridColumn
            {
                Field = "Attachments",
                HeaderText = "",
                Template = CreateAttachmentRenderFragment("resources", "id"),
                Width = "28",
                TextAlign = TextAlign.Center,
                HeaderTextAlign = TextAlign.Center,
                AllowReordering = false,
                ShowInColumnChooser = false,
                ShowColumnMenu = false
            });
        }
        if (feature.TripRouteMap)
        {
            result.Add(new GridColumn
            {
                Field = "TripRoute",
                HeaderText = "",
                Template = CreateTripRouteRenderFragment("resources", "id"),
                Width = "28",
                TextAlign = TextAlign.Center,
                HeaderTextAlign = TextAlign.Center,
                AllowReordering = false,
                ShowInColumnChooser = false,
                ShowColumnMenu = false
            });
        }
        if (feature.Comments)
        { 
            result.Add(new GridColumn
            {
                Field = "Comment",
                HeaderText = "",
                Template = CreateCommentRenderFragment("resources", "id"),
                Width = "28",
                TextAlign = TextAlign.Center,
                HeaderTextAlign = TextAlign.Center,
                AllowReordering = false,
                ShowInColumnChooser = false,
                ShowColumnMenu = false
            });
        }
    }

    /// <summary>
    /// Hidden column marked as identity and primary key; no Index is set, so the position computed
    /// by ColumnIndex is dropped for it.
    /// </summary>
    private GridColumn CreateIdField()
    {
        return new GridColumn
        {
            Field = "id",
            HeaderText = _localizationService[$"ui.datagrid.triplog.header.id"],
            IsIdentity = true,
            IsPrimaryKey = true,
            Template = CreateRenderFragment("id", typeof(Guid)),
            Visible = false,
            ClipMode = ClipMode.EllipsisWithTooltip,
            ShowColumnMenu = false,
            ShowInColumnChooser = false
        };
    }

    /// <summary>
    /// Mirrors CreateIdField for the resourceId field, with the same hidden primary-key flags and
    /// no Index.
    /// </summary>
    private GridColumn CreateResourceIdField()
    {
        return new GridColumn
        {
            Field = "resourceId",
            HeaderText = _localizationService[$"ui.datagrid.triplog.header.resourceId"],
            IsIdentity = true,
            IsPrimaryKey = true,
            Template = CreateRenderFragment("resourceId", typeof(Guid)),
            Visible = false,
            ClipMode = ClipMode.EllipsisWithTooltip,
            ShowColumnMenu = false,
            ShowInColumnChooser = false
        };
    }

    /// <summary>
    /// The list order becomes the column order on the next GenerateColumnsModels call, and only its
    /// names are shown. ToArray copies it, so later edits to the list do not reach the settings; a
    /// null list throws.
    /// </summary>
    public async Task SetVisibleColumnsAsync(List<string> columnsVisible)
    {
        await _TripLogDatagridSettings.PerformInitializationAsync();
        _TripLogDatagridSettings.Value.ColumnsSelected = columnsVisible.ToArray();
    }

    private GridColumn CreateGridModel(PropertyInfo metadata, int index)
    {
        // A null selection is treated as empty, which leaves every non-id column hidden.
        var columnsSelected = _TripLogDatagridSettings.Value.ColumnsSelected?.ToList() ?? [];

        // The comparison ignores case, so a property named "Id" or "ID" also takes this path.
        if (metadata.Name.Equals("id", StringComparison.InvariantCultureIgnoreCase))
            return CreateIdField();

        if (metadata.Name.Equals("resourceId", StringComparison.InvariantCultureIgnoreCase))
            return CreateResourceIdField();

        return new GridColumn()
        {
            Field = metadata.Name,
            HeaderText = _localizationService[$"ui.datagrid.triplog.header.{metadata.Name}"],
            Template = CreateRenderFragment(metadata),
            Visible = metadata.Name != null && columnsSelected.Contains(metadata.Name),
            ClipMode = ClipMode.EllipsisWithTooltip,
            Index = index,
        };
    }

    private static RenderFragment<object> CreateRenderFragment(PropertyInfo prop)
    {
        // Picks the cell component from the property type; a null name throws
        // InvalidOperationException instead.
        if (prop.Name != null) return CreateRenderFragment(prop.Name, GetComponentType(prop));

        throw new InvalidOperationException();
    }

    private static Type GetComponentType(PropertyInfo property)
    {
        var type = property.PropertyType;

        // Nullable and non-nullable forms map to the same component, Point matches only its exact
        // type, and anything unlisted, such as string or decimal, falls back to
        // TextColumn<object>.
        return type switch
        {
            { } when type == typeof(int) || type == typeof(int?) => typeof(IntColumn<object>),
            { } when type == typeof(long) || type == typeof(long?) => typeof(LongColumn<object>),
            { } when type == typeof(float) || type == typeof(float?) => typeof(FloatColumn<object>),
            { } when type == typeof(double) || type == typeof(double?) => typeof(DoubleColumn<object>),
            { } when type == typeof(bool) || type == typeof(bool?) => typeof(BoolColumn<object>),
            { } when type == typeof(DateTime) || type == typeof(DateTime?) => typeof(DateTimeColumn<object>),
            { } when type == typeof(TimeSpan) || type == typeof(TimeSpan?) => typeof(TimeSpanColumn<object>),
            { } when type == typeof(Guid) || type == typeof(Guid?) => typeof(GuidColumn<object>),
            { } when type == typeof(NetTopologySuite.Geometries.Point) => typeof(PointColumn<object>),
            { } when type == typeof(Shared.Models.TripType) || type == typeof(Shared.Models.TripType?) => typeof(TripTypeColumn<object>),
            _ => typeof(TextColumn<object>)
        };
    }

    private static RenderFragment<object> CreateCommentRenderFragment(string entitySet, string propertyName)
    {
        // The row object passed as Context is the only data the comment cell receives; Type is
        // fixed to CommandButtonType.None.
        return context => builder =>
        {
            builder.OpenComponent(0, typeof(CommentColumn));
            builder.AddAttribute(1, "Type", CommandButtonType.None);
            builder.AddAttribute(3, "Context", context);
            builder.CloseComponent();
        };
    }
    private static RenderFragment<object> CreateExpenseRenderFragment(string entitySet, string propertyName)
    {
        // Same shape as the comment fragment, rendering ExpenseColumn for the row.
        return context => builder =>
        {
            builder.OpenComponent(0, typeof(ExpenseColumn));
            builder.AddAttribute(1, "Type", CommandButtonType.None);
            builder.AddAttribute(3, "Context", context);
            builder.CloseComponent();
        };
    }
    private static RenderFragment<object> CreateAttachmentRenderFragment(string entitySet, string propertyName)
    {
        // Same shape as the comment fragment, rendering AttachmentColumn for the row.
        return context => builder =>
        {
            builder.OpenComponent(0, typeof(AttachmentColumn));
            builder.AddAttribute(1, "Type", CommandButtonType.None);
            builder.AddAttribute(3, "Context", context);
            builder.CloseComponent();
        };
    }
    private static RenderFragment<object> CreateTripRouteRenderFragment(string entitySet, string propertyName)
    {
        // Same shape as the comment fragment, rendering TripRouteColumn for the row.
        return context => builder =>
        {
            builder.OpenComponent(0, typeof(TripRouteColumn));
            builder.AddAttribute(1, "Type", CommandButtonType.None);
            builder.AddAttribute(3, "Context", context);
            builder.CloseComponent();
        };
    }

    private static RenderFragment<object> CreateRenderFragment(string propertyName, Type type)
    {
        // For each row, opens the given component type and passes the row as Context and the
        // property name as PropertyName. The type must be a component accepting both parameters,
        // otherwise Blazor throws when the cell renders.
        return context => builder =>
        {
            builder.OpenComponent(0, type);
            builder.AddAttribute(1, "Context", context);
            builder.AddAttribute(2, "PropertyName", propertyName);
            builder.CloseComponent();
        };
    }

    public static Dictionary<string, PropertyInfo> GetDataTypes(TripViewModel trip)
    {
        // Uses the default ordinal, case-sensitive comparer, which is why later lookups by saved
        // names must match case exactly.
        var result = new Dictionary<string, PropertyInfo>();
        foreach (var prop in trip.GetType().GetProperties())
            result[prop.Name] = prop;
        return result;
    }

    /// <summary>
    /// Assigns consecutive positions, first to the selected names in selection order, then to the
    /// remaining properties in GetProperties order. Example: props Id, Date, Distance with
    /// selection ["Distance", "Old"] gives Distance=0, Id=1, Date=2, and "Old" is dropped.
    /// </summary>
    public static Dictionary<string, int> ColumnIndex(Dictionary<string, PropertyInfo> props, string[] selectedColumns)
    {
        var result = new Dictionary<string, int>();
        var i = 0;

        // Ordre de sélection en premier
        if (selectedColumns != null && selectedColumns.Length > 0)
        {
            // Names that are not properties are skipped and use no position; a repeated name keeps
            // its last position and leaves an unused number behind.
            foreach (var name in selectedColumns.Where(props.ContainsKey))
            {
                result[name] = i;
                i++;
            }
        }

        // Puis le reste
        foreach (var name in selectedColumns is { Length: > 0 }
                     ? props.Values.Select(c => c.Name).Where(c => !selectedColumns.Contains(c)).ToList()
                     : props.Values.Select(c => c.Name).ToList())
        {
            // Numbering continues where the selection stopped; with a null or empty selection
            // every property is numbered here, starting at 0.
            result[name] = i;
            i++;
        }

        return result;
    }

}
