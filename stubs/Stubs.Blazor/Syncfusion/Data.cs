// Stand-in for Syncfusion.Blazor.Data: the query, request and result that pass between a grid and its
// adaptor, written from the client's calls. Not Syncfusion's code.
using System.Collections;
using Microsoft.AspNetCore.Components;
using Stubs.Blazor.Sf;

namespace Syncfusion.Blazor.Data;

/// <summary>Extra parameters and search filters that the grid adds to each request.</summary>
public class Query
{
    internal Dictionary<string, object?> Params { get; } = new();
    internal List<SearchFilter> Searches { get; } = new();

    public Query AddParams(string key, object? value)
    {
        Params[key] = value;
        return this;
    }

    public Query Search(string searchKey, List<string> fieldNames, string? @operator = null, bool ignoreCase = false, bool ignoreAccent = false)
    {
        Searches.Add(new SearchFilter { Key = searchKey, Fields = fieldNames, Operator = @operator ?? "contains", IgnoreCase = ignoreCase, IgnoreAccent = ignoreAccent });
        return this;
    }

    /// <summary>Equal for queries with the same content, so a rebuilt but unchanged query does not reload.</summary>
    internal string Signature => string.Join("&", Params.Select(p => $"{p.Key}={p.Value}")) + "|"
        + string.Join("&", Searches.Select(s => $"{string.Join(",", s.Fields ?? new())} {s.Operator} {s.Key}"));
}

public class SearchFilter
{
    public List<string> Fields { get; set; } = new();
    public string Key { get; set; } = string.Empty;
    public string Operator { get; set; } = "contains";
    public bool IgnoreCase { get; set; }
    public bool IgnoreAccent { get; set; }
}

public class Sort
{
    public string Name { get; set; } = string.Empty;
    /// <summary>"Ascending" or "Descending".</summary>
    public string Direction { get; set; } = "Ascending";
}

/// <summary>What the grid asks its adaptor for.</summary>
public class DataManagerRequest
{
    public int Skip { get; set; }
    public int Take { get; set; }
    public bool RequiresCounts { get; set; }
    public List<Sort>? Sorted { get; set; }
    public List<SearchFilter>? Search { get; set; }
    public List<string>? Select { get; set; }
    public IDictionary<string, object?>? Params { get; set; }
}

/// <summary>One page of rows with the total count across all pages.</summary>
public class DataResult
{
    public IEnumerable? Result { get; set; }
    public int Count { get; set; }
}

/// <summary>Names the adaptor type of its grid; the grid builds it from the services.</summary>
public class SfDataManager : BaseComponent
{
    [CascadingParameter] private GridHost? Grid { get; set; }
    [Parameter] public Type? AdaptorInstance { get; set; }
    [Parameter] public Adaptors Adaptor { get; set; }

    protected override void OnParametersSet()
    {
        if (Grid is not null) Grid.AdaptorType = AdaptorInstance;
    }
}
