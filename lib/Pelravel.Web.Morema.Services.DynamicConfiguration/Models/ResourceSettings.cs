namespace Pelravel.Web.Morema.Services.DynamicConfiguration.Models;

/// <summary>
/// The resource fields the map's resource panel asks for.
/// </summary>
public class ResourceSettings : DynamicSettings
{
    private string[] _resourceFieldKeys = [];

    public string[] ResourceFieldKeys { get => _resourceFieldKeys; set => Set(ref _resourceFieldKeys, value); }
}
