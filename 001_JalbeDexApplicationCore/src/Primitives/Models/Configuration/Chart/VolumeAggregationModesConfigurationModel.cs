using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Chart;

/// <summary>
/// Configuration model for volume aggregation modes.
/// </summary>
public class VolumeAggregationModesConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="VolumeAggregationModesConfigurationModel"/> class.
    /// </summary>
    /// <param name="type">Volume aggregation mode.</param>
    public VolumeAggregationModesConfigurationModel(VolumeAggregationMode type)
    {
        // Type is readonly after construction, so Name always uses one mapping entry.
        Type = type;
    }

    /// <summary>
    /// Gets the volume aggregation mode value for this configuration entry.
    /// </summary>
    public readonly VolumeAggregationMode Type;

    /// <summary>
    /// Gets the localized display name for the aggregation mode.
    /// </summary>
    [LocalizedProperty]
    public string Name => L[TranslationKeyMapper.VolumeAggregationModeNames[Type]];
}
