using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Chart;

/// <summary>
/// Configuration model for chart crosshair line style presets.
/// </summary>
public class CrosshairLineStyleConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CrosshairLineStyleConfigurationModel"/> class.
    /// </summary>
    /// <param name="type">Crosshair line style preset.</param>
    public CrosshairLineStyleConfigurationModel(CrosshairLineStyle type)
    {
        // Type is fixed at construction, so the translation key behind Name never changes.
        Type = type;
    }

    /// <summary>
    /// Gets the crosshair line style value for this preset entry.
    /// </summary>
    public readonly CrosshairLineStyle Type;

    /// <summary>
    /// Gets the localized display name for the line style.
    /// </summary>
    [LocalizedProperty]
    public string Name => L[TranslationKeyMapper.CrosshairLineStyleNames[Type]];
}
