namespace Pelravel.Web.Morema.Services.DynamicConfiguration.Models;

/// <summary>
/// The user's language and map start.
/// </summary>
public class UserSettings : DynamicSettings
{
    private string _selectedLanguage = "en-GB";
    private double[] _mapCenterCoords = [10.4, 56.0];
    private bool _enableMunicipalityLayer = true;

    /// <summary>
    /// Culture name, e.g. "en-GB".
    /// </summary>
    public string SelectedLanguage { get => _selectedLanguage; set => Set(ref _selectedLanguage, value); }

    /// <summary>
    /// Map home centre as [longitude, latitude].
    /// </summary>
    public double[] MapCenterCoords { get => _mapCenterCoords; set => Set(ref _mapCenterCoords, value); }

    public bool EnableMunicipalityLayer { get => _enableMunicipalityLayer; set => Set(ref _enableMunicipalityLayer, value); }
}
