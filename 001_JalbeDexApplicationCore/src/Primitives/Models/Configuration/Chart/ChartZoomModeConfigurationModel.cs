using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Chart;

/// <summary>
/// Configuration model for chart zoom mode presets.
/// </summary>
public class ChartZoomModeConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ChartZoomModeConfigurationModel"/> class.
    /// </summary>
    /// <param name="type">Chart zoom mode preset.</param>
    public ChartZoomModeConfigurationModel(ChartZoomMode type)
    {
        // Type is set once here and is readonly afterwards, so Name always resolves the same key.
        Type = type;
    }

    /// <summary>
    /// Gets the zoom mode value for this preset entry.
    /// </summary>
    public readonly ChartZoomMode Type;

    /// <summary>
    /// Gets the localized display name for the zoom mode.
    /// </summary>
    [LocalizedProperty]
    public string Name => L[TranslationKeyMapper.ChartZoomModeNames[Type]];
}
