/*
 * Builds Syncfusion grid column definitions for vehicle resources. `GenerateColumnsModels` loads
 * the user's datagrid settings, fetches the vehicle field metadata and flattens it into a
 * dictionary keyed by field name. It then adds the name and id entries and orders the columns with
 * `ColumnIndex`, putting the selected ones first. Each field becomes a `GridColumn` whose cell
 * template picks a typed cell component from the field's data type, and an edit navigation column
 * goes last. `SetVisibleColumnsAsync` replaces the selection on the settings value, and later
 * column builds use that selection for order and visibility.
 */
using Microsoft.AspNetCore.Components;
using Pelravel.Common.Dataverse.Enums;
using Pelravel.Common.Dataverse.Models.Resources;
using Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.ComplexTypes;
using Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.SimpleTypes;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Models;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Settings;
using Syncfusion.Blazor.Grids;
using System.Linq.Expressions;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.GridColumnGenerator;

public class VehicleColumnGridGenerator : IDataGridColumnGenerator
{
    private readonly IResourceService _resourceService;
    private readonly ILocalizationService _localizationService;
    /// <summary>
    /// Per-user column selection. `PerformInitializationAsync` is awaited before `Value` is read in
    /// both public entry points.
    /// </summary>
    private readonly IDynamicUserSettings<VehicleDatagridSettings> _resourceDatagridSettings;

    public VehicleColumnGridGenerator(IResourceService resourceService, ILocalizationService localizationService, IDynamicUserSettings<VehicleDatagridSettings> resourceDatagridSettings)
    {
        _resourceService = resourceService;
        _localizationService = localizationService;
        _resourceDatagridSettings = resourceDatagridSettings;
    }

    /// <inheritdoc />
    public async Task<List<GridColumn>> GenerateColumnsModels()
    {
        // Must run first, because `ColumnIndex` and `CreateGridModel` both read
        // `Value.ColumnsSelected`.
        await _resourceDatagridSettings.PerformInitializationAsync();
        List<GridColumn> columns = new();
        var resourceModels = GetDataTypes(await _resourceService.GetResourceModelFields("vehicle", null));
        // These keys are added or overwritten so the name and id columns always exist. They carry
        // no data type because `CreateGridModel` sends them to dedicated builders.
        resourceModels["name"] = new ResourceFieldModel { Name = "name" };
        resourceModels["id"] = new ResourceFieldModel { Name = "id" };
        // A null or empty selection makes `ColumnIndex` number every field in dictionary order.
        foreach (KeyValuePair<string, int> pair in ColumnIndex(resourceModels, _resourceDatagridSettings.Value.ColumnsSelected))
        {
            columns.Add(CreateGridModel(resourceModels[pair.Key], pair.Value));
        }

        // Appended after all data columns. Its template links each row to the "resources" entity
        // set by the row's id, and it is kept out of reordering, the chooser and the column menu.
        columns.Add(new GridColumn
        {
            Field = "Edit",
            HeaderText = "",
            Template = CreateNavigationRenderFragment("resources", "id"),
            Width = "28",
            TextAlign = TextAlign.Center,
            HeaderTextAlign = TextAlign.Center,
            AllowReordering = false,
            ShowInColumnChooser = false,
            ShowColumnMenu = false
        });

        return columns;
    }

    /// <summary>
    /// Hidden column with no chooser entry; its template forces text rendering.
    /// </summary>
    private GridColumn CreateNameField()
    {
        return new()
        {
            Field = "name",
            ClipMode = ClipMode.EllipsisWithTooltip,
            HeaderText = _localizationService["ui.datagrid.resources.header.name"],
            Template = CreateRenderFragment(new ResourceFieldModel()
            {
                Name = "name",
                DataType = ResourceFieldDataType.Text
            }),
            Visible = false,
            ShowColumnMenu = false,
            ShowInColumnChooser = false
        };
    }

    /// <summary>
    /// Hidden key column, marked as primary key and identity, so the grid can identify rows.
    /// </summary>
    private GridColumn CreateIdField()
    {
        return new()
        {
            Field = "id",
            HeaderText = _localizationService["ui.datagrid.resources.header.id"],
            Template = CreateRenderFragment(new ResourceFieldModel()
            {
                Name = "id",
                DataType = ResourceFieldDataType.Text
            }),
            Visible = false,
            ShowColumnMenu = false,
            IsPrimaryKey = true,
            IsIdentity = true,
            ShowInColumnChooser = false,
            ClipMode = ClipMode.EllipsisWithTooltip
        };
    }

    public async Task SetVisibleColumnsAsync(List<string> columnsVisible)
    {
        await _resourceDatagridSettings.PerformInitializationAsync();
        // Copies the list into the settings value. The next `GenerateColumnsModels` call uses it
        // for column order and visibility.
        _resourceDatagridSettings.Value.ColumnsSelected = columnsVisible.ToArray();
    }

    private GridColumn CreateGridModel(ResourceFieldModel metadata, int index)
    {
        // A null selection becomes an empty list, so every generic column is then hidden.
        List<string> visibleColumn = _resourceDatagridSettings.Value.ColumnsSelected?.ToList() ?? new List<string>();

        // Name and id return early, so those two columns get no `Index` from the computed order.
        if (metadata.Name == "name")
        {
            return CreateNameField();
        }

        if (metadata.Name == "id")
        {
            return CreateIdField();
        }

        // The header key comes from the field name; for example, "mileage" becomes
        // "ui.datagrid.resources.header.mileage". The column is visible only if the name is in the
        // saved selection.
        return new GridColumn
        {
            Field = metadata.Name,
            HeaderText = _localizationService["ui.datagrid.resources.header." + metadata.Name],
            Template = CreateRenderFragment(metadata),
            Visible = metadata.Name != null && visibleColumn.Contains(metadata.Name),
            ClipMode = ClipMode.EllipsisWithTooltip,
            Index = index
        };
    }

    private static RenderFragment<object> CreateRenderFragment(ResourceFieldModel fieldModel)
    {
        // Fields from `GetDataTypes` always have a name, so columns built by this class never
        // reach this throw.
        if (fieldModel.Name == null)
        {
            throw new InvalidOperationException();
        }
        Type columnType = GetComponentType(fieldModel);
        return CreateRenderFragment(fieldModel.Name, columnType);
    }

    private static Type GetComponentType(ResourceFieldModel fieldModel)
    {
        Type columnType;
        // `Int`, `Float` and `Boolean` map to matching components, and `DateTime` maps to the
        // date-only component. Every other value, and a null, uses the text component.
        if (fieldModel.DataType is not null)
        {
            switch (fieldModel.DataType)
            {
                case ResourceFieldDataType.Int:
                    columnType = typeof(IntColumn<object>);
                    break;
                case ResourceFieldDataType.Float:
                    columnType = typeof(FloatColumn<object>);
                    break;
                case ResourceFieldDataType.Boolean:
                    columnType = typeof(BoolColumn<object>);
                    break;
                case ResourceFieldDataType.DateTime:
                    columnType = typeof(DateColumn<object>);
                    break;
                default:
                    columnType = typeof(TextColumn<object>);
                    break;
            }
        }
        else
        {
            columnType = typeof(TextColumn<object>);
        }

        return columnType;
    }

    private static RenderFragment<object> CreateRenderFragment(string propertyName, Type type)
    {
        // The closure captures the property name and component type. Each row render opens that
        // component with the row as `Context`, and the sequence numbers stay fixed because the
        // structure never varies.
        return context => builder =>
        {
            builder.OpenComponent(0, type);
            builder.AddAttribute(1, "Context", context);
            builder.AddAttribute(2, "PropertyName", propertyName);
            builder.CloseComponent();
        };
    }

    private static RenderFragment<object> CreateNavigationRenderFragment(string entitySet, string propertyName)
    {
        // Same pattern as the plain cell, plus `EntitySet`, which tells the link component where
        // to navigate.
        return context => builder =>
        {
            builder.OpenComponent(0, typeof(GoToEntityColumn<object>));
            builder.AddAttribute(1, "Context", context);
            builder.AddAttribute(2, "PropertyName", propertyName);
            builder.AddAttribute(3, "EntitySet", entitySet);
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// When a viehcle contains multiple resources, if any field is present in one of the resources consider the visibility on.
    /// </summary>
    public static Dictionary<string, ResourceFieldModel> GetDataTypes(List<ResourceModel>? models)
    {
        // Walks tabs, then categories, then entries, then field models, treating null lists as
        // empty. When resources repeat a name, the last one wins; if two resources both define
        // "color", the second one's model is kept.
        var fields = new Dictionary<string, ResourceFieldModel>();
        if (models == null || models.Count <= 0)
        {
            return fields;
        }

        foreach (ResourceModel resourceModel in models)
        {
            // Resources with no tabs add nothing.
            if (resourceModel is { Tabs: null or { Count: 0 } })
            {
                continue;
            }

            var visibleFields = resourceModel.Tabs
                                             .SelectMany(c => c.Categories ?? new List<ResourceModelCategory>())
                                             .SelectMany(c => c.Entries ?? new List<ResourceModelEntry>())
                                             .Select(c => c.FieldModel)
                                             .Where(fieldModel => fieldModel is not null && fieldModel.Name is not null);
            foreach (ResourceFieldModel field in visibleFields)
            {
                fields[field.Name] = field;
            }
        }

        return fields;
    }

    public static Dictionary<string, ResourceFieldModel> GetDataTypes(List<ResourceFieldModel>? models)
    {
        // Flat-list variant. It skips null entries and unnamed fields, and the last duplicate name
        // wins.
        var fields = new Dictionary<string, ResourceFieldModel>();
        if (models == null || models.Count <= 0)
        {
            return fields;
        }

        var visibleFields = models.Where(fieldModel => fieldModel is not null && fieldModel.Name is not null);
        foreach (ResourceFieldModel field in visibleFields)
        {
            fields[field.Name] = field;
        }

        return fields;
    }

    public static Dictionary<string, int> ColumnIndex(Dictionary<string, ResourceFieldModel> models, string[] selectedColumns)
    {
        // Selected names that exist in `models` get 0..k-1 in selection order, and unknown names
        // are dropped. For example, fields {a,b,c,d} with selection ["c","x","a"] give c=0 and
        // a=1, then b=2 and d=3.
        var indexes = new Dictionary<string, int>();
        int index = 0;
        if (selectedColumns is { Length: > 0 })
        {
            foreach (string selectedColumn in selectedColumns.Where(models.ContainsKey))
            {
                indexes[selectedColumn] = index;
                index++;
            }
        }

        // The remaining fields follow in dictionary order. This relies on each value's `Name`
        // matching its key, which holds for the dictionaries built in this class.
        foreach (var item in selectedColumns is { Length: > 0 } ? models.Values.Select(c => c.Name).Where(c => !selectedColumns.Contains(c)).ToList() : models.Values.Select(c => c.Name).ToList())
        {
            indexes[item] = index;
            ++index;
        }

        return indexes;
    }
}
