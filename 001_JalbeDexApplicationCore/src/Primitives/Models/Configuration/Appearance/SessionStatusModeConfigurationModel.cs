using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Appearance;

/// <summary>
/// Represents a wrapper for session status mode enum values with localized names.
/// Provides a model that encapsulates a <see cref="SessionStatusMode"/> along with its localized string representation.
/// </summary>
public class SessionStatusModeConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    /// <summary>
    /// Initializes a new instance of <see cref="SessionStatusModeConfigurationModel"/> with the specified session status mode.
    /// </summary>
    /// <param name="mode">The session status mode to wrap in this configuration model.</param>
    public SessionStatusModeConfigurationModel(SessionStatusMode mode)
    {
        // Mode is fixed here, so the key passed to the localizer stays the same for this entry's
        // lifetime.
        Mode = mode;
    }

    /// <summary>
    /// Gets the session status mode value represented by this configuration model.
    /// </summary>
    public readonly SessionStatusMode Mode;

    /// <summary>
    /// Gets the localized name of the session status mode.
    /// </summary>
    [LocalizedProperty]
    public string Name => L[TranslationKeyMapper.SessionStatusModeNames[Mode]];
}
