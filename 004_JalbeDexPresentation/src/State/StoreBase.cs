using System.ComponentModel;

namespace JalbeDex.Presentation.State;

/// <summary>
/// Represents a base class for stores.
/// </summary>
/// <remarks>
/// This class implements the INotifyPropertyChanged interface.
/// </remarks>
public class StoreBase : INotifyPropertyChanged
{
    /// <summary>
    /// Releases all the resources used by the JalbeDex.Presentation.State.StoreBase class.
    /// </summary>
    public virtual void Dispose()
    {
        
    }

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Notifies listeners that a property value has changed.
    /// </summary>
    /// <param name="propertyName">Name of the property that changed.</param>
    protected void OnPropertyChanged(string propertyName)
    {
        // Copying the event through ?. means a handler removed at the same moment cannot cause a
        // null reference. Passing a property name is the caller's job; it is not filled in
        // automatically.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
