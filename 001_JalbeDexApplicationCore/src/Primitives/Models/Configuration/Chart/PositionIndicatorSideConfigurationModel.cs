using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Chart;

/// <summary>
/// Configuration model for position indicator side presets.
/// </summary>
public class PositionIndicatorSideConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PositionIndicatorSideConfigurationModel"/> class.
    /// </summary>
    /// <param name="type">Position indicator side preset.</param>
    public PositionIndicatorSideConfigurationModel(PositionIndicatorSide type)
    {
        // Type cannot change after construction, so Name always reads the same key.
        Type = type;
    }

    /// <summary>
    /// Gets the position indicator side value for this preset entry.
    /// </summary>
    public readonly PositionIndicatorSide Type;

    /// <summary>
    /// Gets the localized display name for the side.
    /// </summary>
    [LocalizedProperty]
    public string Name => L[TranslationKeyMapper.PositionIndicatorSideNames[Type]];
}
