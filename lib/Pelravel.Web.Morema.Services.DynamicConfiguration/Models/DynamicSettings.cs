using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Pelravel.Web.Morema.Services.DynamicConfiguration.Models;

/// <summary>
/// Base of the user settings types: a property set to a new value raises PropertyChanged, on
/// which DynamicUserSettings saves the settings.
/// </summary>
public abstract class DynamicSettings : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
