using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Chart;

/// <summary>
/// Configuration model for NATR board position presets.
/// </summary>
public class NatrBoardPositionConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="NatrBoardPositionConfigurationModel"/> class.
    /// </summary>
    /// <param name="type">NATR board position preset.</param>
    public NatrBoardPositionConfigurationModel(NatrBoardPosition type)
    {
        // Type is readonly after this, so the entry always maps to one translation key.
        Type = type;
    }

    /// <summary>
    /// Gets the board position value for this preset entry.
    /// </summary>
    public readonly NatrBoardPosition Type;

    /// <summary>
    /// Gets the localized display name for the position.
    /// </summary>
    [LocalizedProperty]
    public string Name => L[TranslationKeyMapper.NatrBoardPositionNames[Type]];
}
