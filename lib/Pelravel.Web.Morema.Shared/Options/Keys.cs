namespace Pelravel.Web.Morema.Shared.Options;

/// <summary>
/// Licence and map keys, bound from the "Keys" section of appsettings.json.
/// </summary>
public class Keys
{
    public string? SyncfusionLicense { get; set; }
    public string? AzureMap { get; set; }
}
