// Stand-in for Syncfusion's Blazor packages (Syncfusion.Blazor, Syncfusion.Licensing): the core types the
// client names, written from the client's calls. Not Syncfusion's code.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Schedule;

namespace Syncfusion.Blazor
{
    /// <summary>Base of the stand-in components; gives them their texts through the string localizer.</summary>
    public abstract class BaseComponent : ComponentBase
    {
        [Inject] private IServiceProvider StubServices { get; set; } = default!;

        /// <summary>The localized text of a key, or the stand-in's English text when none is served.</summary>
        protected string L(string key) => Stubs.Blazor.Sf.Texts.Get(StubServices, key);
    }

    /// <summary>Gives the components their texts; the client serves them from its localization cache.</summary>
    public interface ISyncfusionStringLocalizer
    {
        string GetText(string key);
    }

    /// <summary>Reads rows for a grid; subclasses query their server.</summary>
    public abstract class DataAdaptor
    {
        public abstract Task<object> ReadAsync(DataManagerRequest dataManagerRequest, string? additionalParam = null);
    }

    public enum Adaptors { CustomAdaptor }

    public enum AnimationEffect { None }

    public static class SyncfusionBlazorExtensions
    {
        /// <summary>The stand-in components need no services of their own.</summary>
        public static IServiceCollection AddSyncfusionBlazor(this IServiceCollection services) => services;
    }
}

namespace Syncfusion.Licensing
{
    /// <summary>Keeps the registered licence key; validates nothing.</summary>
    public static class SyncfusionLicenseProvider
    {
        public static string? LicenseKey { get; private set; }

        public static void RegisterLicense(string? licenseKey) => LicenseKey = licenseKey;
    }
}

// Namespaces the client imports without naming a type from them.
namespace Syncfusion.Blazor.Calendars { internal static class Namespace { } }
namespace Syncfusion.Blazor.Lists { internal static class Namespace { } }
namespace Syncfusion.Blazor.SplitButtons { internal static class Namespace { } }

namespace Stubs.Blazor.Sf
{
    using global::Syncfusion.Blazor;

    /// <summary>Texts through ISyncfusionStringLocalizer, with English texts for keys it does not serve.</summary>
    public static class Texts
    {
        private static readonly Dictionary<string, string> English = new()
        {
            ["Grid_Search"] = "Search",
            ["Grid_Columnchooser"] = "Columns",
            ["Grid_Pdfexport"] = "PDF Export",
            ["Grid_Excelexport"] = "Excel Export",
            ["Grid_Csvexport"] = "CSV Export",
            ["Grid_EmptyRecord"] = "No records to display",
            ["Pager_PagerDropDown"] = "Items per page",
            ["Pager_CurrentPageInfo"] = "{0} of {1} pages",
            ["Pager_TotalItemsInfo"] = "({0} items)",
            ["DropDownList_NoRecordsTemplate"] = "No records found",
            ["Dialog_Close"] = "Close",
            ["Uploader_Remove"] = "Remove",
            ["Schedule_Today"] = "Today",
            ["Schedule_Day"] = "Day",
            ["Schedule_Week"] = "Week",
            ["Schedule_WorkWeek"] = "Work Week",
            ["Schedule_Month"] = "Month",
            ["Schedule_Year"] = "Year",
            ["Schedule_Agenda"] = "Agenda",
        };

        public static string Get(IServiceProvider services, string key)
        {
            var text = services.GetService<ISyncfusionStringLocalizer>()?.GetText(key);
            return string.IsNullOrEmpty(text) || text == key ? English.GetValueOrDefault(key, key) : text;
        }
    }

    /// <summary>Reads a named value from a row: a dictionary (ExpandoObject) or an object's property.</summary>
    public static class Fields
    {
        public static object? Get(object? row, string? name)
        {
            if (row is null || string.IsNullOrEmpty(name)) return null;
            if (row is IDictionary<string, object?> map)
            {
                if (map.TryGetValue(name, out var value)) return Plain(value);
                var key = map.Keys.FirstOrDefault(k => k.Equals(name, StringComparison.OrdinalIgnoreCase));
                return key is null ? null : Plain(map[key]);
            }
            var property = row.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return Plain(property?.GetValue(row));
        }

        /// <summary>JSON values of ExpandoObject rows become strings, dates, numbers and booleans.</summary>
        private static object? Plain(object? value) => value is not JsonElement json ? value : json.ValueKind switch
        {
            JsonValueKind.String => json.TryGetDateTime(out var date) ? date : json.GetString(),
            JsonValueKind.Number => json.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Null or JsonValueKind.Undefined => null,
            _ => json.GetRawText(),
        };

        public static string Text(object? value) => value switch
        {
            null => string.Empty,
            DateTime date => date.ToString("g", CultureInfo.CurrentCulture),
            IFormattable formattable => formattable.ToString(null, CultureInfo.CurrentCulture),
            _ => value.ToString() ?? string.Empty,
        };

        /// <summary>A CSS size: a bare number is taken as pixels.</summary>
        public static string Css(string property, string? size) => string.IsNullOrEmpty(size) ? string.Empty
            : $"{property}:{size}{(double.TryParse(size, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? "px" : "")};";
    }

    /// <summary>A child tag that only holds other child tags.</summary>
    public class Holder : BaseComponent
    {
        [Parameter] public RenderFragment? ChildContent { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
    }

    /// <summary>Non-generic side of SfGrid, for the settings children.</summary>
    public abstract class GridHost : BaseComponent
    {
        public GridPageSettings PageSettings { get; internal set; } = new();
        internal Type? AdaptorType { get; set; }
        internal abstract void PagingChanged();
    }

    /// <summary>Non-generic side of SfSchedule, for the children that configure it.</summary>
    public abstract class ScheduleHost : BaseComponent
    {
        internal List<View> Views { get; } = new();
        internal Dictionary<string, string> FieldNames { get; } = new();
        internal System.Collections.IEnumerable? Events { get; set; }
        internal void Changed() => InvokeAsync(StateHasChanged);
    }

    /// <summary>Lets DropDownListFieldSettings reach its generic dropdown.</summary>
    public interface IDropDownHost
    {
        global::Syncfusion.Blazor.DropDowns.DropDownListFieldSettings? Fields { get; set; }
        void Changed();
    }
}
