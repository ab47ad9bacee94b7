/*
 * Base class for datagrid cell components. It reads one named value from the row `Context`, which
 * is either a string-keyed dictionary or any object whose public properties are turned into a
 * dictionary. A `JsonElement` value is deserialized to the requested type, and any other value is
 * cast to it. A missing key returns the default, and so does a failed cast or deserialization,
 * which is also written to the console.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Text.Json;
using Microsoft.Extensions.Localization;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate;

public abstract class BaseColumn<TItem> : ComponentBase
{
    [Parameter]
    public TItem Context { get; set; }

    [Parameter]
    public string PropertyName { get; set; }

    [Inject]
    public NavigationManager Navigation { get; set; }

    public TOut GetPropertyValue<TOut>(TOut defaultValue = default(TOut))
    {
        return GetContextValue(PropertyName, defaultValue);
    }

    public TOut GetContextValue<TOut>(string key, TOut defaultValue = default(TOut))
    {
        // An `IDictionary<string, object>` row is used as it is. Any other row gets a new
        // name-to-value snapshot of its public properties on every call.
        var dictionaryContext = Context as IDictionary<string, object> ?? Context.GetType().GetProperties()
                                                                             .Select(x => new KeyValuePair<string, object>(x.Name, x.GetValue(Context)))
                                                                             .ToDictionary(x => x.Key, x => x.Value);
        if (dictionaryContext.TryGetValue(key, out object? value))
        {
            try
            {
                // Values that are still raw JSON, for example from loosely typed deserialized
                // rows, are converted to `TOut` here.
                if (value is JsonElement jsonElement)
                {
                    return DeserializeElement<TOut>(jsonElement);
                }

                // The cast only unboxes to the exact type. For example, a boxed `int` read as
                // `int?` works, but read as `long?` it throws `InvalidCastException`, which falls
                // through to `defaultValue`.
                return (TOut)value;
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
                return defaultValue;
            }
        }
        else
        {
            return defaultValue;
        }
    }

    private static TOut DeserializeElement<TOut>(JsonElement value)
    {
        return JsonSerializer.Deserialize<TOut>(value);
    }
}
