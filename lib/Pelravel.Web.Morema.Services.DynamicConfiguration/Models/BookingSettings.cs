namespace Pelravel.Web.Morema.Services.DynamicConfiguration.Models;

/// <summary>
/// The user's booking settings (none yet).
/// </summary>
public class BookingSettings : DynamicSettings;
