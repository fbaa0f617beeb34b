using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Chart;

/// <summary>
/// Configuration model for screener NATR text placement presets.
/// </summary>
public class ScreenerTextPositionConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ScreenerTextPositionConfigurationModel"/> class.
    /// </summary>
    /// <param name="type">Screener NATR text position preset.</param>
    public ScreenerTextPositionConfigurationModel(ScreenerTextPosition type)
    {
        // Type is readonly after construction, so the translation key stays the same.
        Type = type;
    }

    /// <summary>
    /// Gets the screener text position value for this preset entry.
    /// </summary>
    public readonly ScreenerTextPosition Type;

    /// <summary>
    /// Gets the localized display name for the position.
    /// </summary>
    [LocalizedProperty]
    public string Name => L[TranslationKeyMapper.ScreenerTextPositionNames[Type]];
}
