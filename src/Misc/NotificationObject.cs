using System.ComponentModel;

namespace Lib.NetExtension.Misc;

/// <summary>
/// Base for objects that tell bindings about changed properties by name.
/// </summary>
public abstract class NotificationObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected void RaisePropertyChanged(string propertyName) => OnPropertyChanged(propertyName);
}
