using System.ComponentModel;
using Microsoft.Extensions.Logging;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Models;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Configuration;

namespace Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Settings;

/// <summary>
/// The signed-in user's settings of type T.
/// </summary>
public interface IDynamicUserSettings<T> where T : DynamicSettings, new()
{
    /// <summary>
    /// The loaded settings (the type's defaults until loaded). Setting one of its properties
    /// saves the settings.
    /// </summary>
    T Value { get; }

    /// <summary>
    /// Loads the settings once; a failed load is tried again on the next call.
    /// </summary>
    Task PerformInitializationAsync();
}

public class DynamicUserSettings<T>(
    IAuthenticatedConfigurationService configurationService,
    ILogger<DynamicUserSettings<T>> logger) : IDynamicUserSettings<T> where T : DynamicSettings, new()
{
    private Task? _initialization;
    private Task _saving = Task.CompletedTask;

    public T Value { get; private set; } = new();

    public async Task PerformInitializationAsync()
    {
        _initialization ??= LoadAsync();
        try
        {
            await _initialization;
        }
        catch
        {
            _initialization = null;
            throw;
        }
    }

    private async Task LoadAsync()
    {
        var value = await configurationService.GetUserSettings<T>() ?? new T();
        // Only loaded settings are saved back, so defaults never overwrite what the server holds.
        value.PropertyChanged += OnPropertyChanged;
        Value = value;
    }

    /// <summary>
    /// Starts the save at once; saves run one after another, so the last change is stored last.
    /// </summary>
    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e) => _saving = SaveAfterAsync(_saving);

    private async Task SaveAfterAsync(Task previous)
    {
        await previous;
        try
        {
            await configurationService.SaveUserSettings(Value);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Saving the user settings {Settings} failed", typeof(T).Name);
        }
    }
}
