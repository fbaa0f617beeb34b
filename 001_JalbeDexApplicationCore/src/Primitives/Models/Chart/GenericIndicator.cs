using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;

namespace JalbeDex.ApplicationCore.Primitives.Models.Chart;

/// <summary>
/// Generic indicator class for available built-in indicators.
/// </summary>
/// <seealso cref="DynamicLocalizedNotifyPropertyChangedBase" />
public class GenericIndicator : DynamicLocalizedNotifyPropertyChangedBase
{
    /// <summary>
    /// Type of indicator.
    /// </summary>
    public IndicatorType Type { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is selected.
    /// </summary>
    public bool IsSelected
    {
        get;
        // Notifies only on an actual change so selection bindings in indicator lists update.
        set => SetProperty(ref field, value);
    }
}
