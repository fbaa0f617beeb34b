/*
 * Holds the appearance setting for session status mode, which defaults to Full, and moves it to
 * and from an AppearanceConfigurationDTO. Each assignment to CurrentSessionStatusMode goes through
 * SetProperty with OnConfigurationAreaChanged as the callback, which raises
 * ConfigurationAreaChanged tagged as Appearance. Load and Reset both assign through that property
 * rather than the field.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Appearance;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Configurations.Appearance;

/// <summary>
/// Generic "Appearance" configuration options.
/// </summary>
public class AppearanceGenericConfiguration : NotifyPropertyChangedBase, IAppearanceConfigurationSavable
{
    private SessionStatusModeConfigurationModel _currentSessionStatusMode = new(SessionStatusMode.Full);

    /// <summary>
    /// Shows the mode in which the scanner operates during a positive swap.
    /// </summary>
    public SessionStatusModeConfigurationModel CurrentSessionStatusMode
    {
        get => _currentSessionStatusMode;
        set => SetProperty(ref _currentSessionStatusMode, value, OnConfigurationAreaChanged);
    }

    #region IAppearanceConfigurationSavable Implementation

    public SavableConfigurationType ConfigurationAreaType => SavableConfigurationType.Appearance;
    public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;
    public void InitConfigurationAreaChanged()
    {
    }

    private void OnConfigurationAreaChanged()
    {
        // ! STRICTLY ! - do not delete/remove this event invoke
        ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
    }

    public void Load(AppearanceConfigurationDTO dto)
    {
        // A null DTO or a null option list returns early and keeps the current mode.
        if (dto?.AppearanceOptions is null) // безопасно
            return;

        // The option list becomes a dictionary so GetTypedValue can look up
        // AppearanceSessionStatusMode; the current mode is passed along with it.
        var o = ConfigurationOptionsMapper.OptionsToDictionary(dto.AppearanceOptions);
        CurrentSessionStatusMode =
            new SessionStatusModeConfigurationModel(
                ConfigurationOptionsMapper.GetTypedValue<SessionStatusMode>(
                    CurrentSessionStatusMode.Mode,
                    OptionType.AppearanceSessionStatusMode,
                    o));
    }

    /// <summary>
    /// Writes exactly one option, the current mode under AppearanceSessionStatusMode, the same key
    /// Load reads.
    /// </summary>
    public AppearanceConfigurationDTO Save() =>
        new()
        {
            AppearanceOptions = [
                ConfigurationOptionsMapper.CreateOption(
                    CurrentSessionStatusMode.Mode, OptionType.AppearanceSessionStatusMode),
            ],
        };

    public void Reset()
    {
        // A fresh instance supplies the field initializer's default, so Full is defined in one
        // place.
        var model = new AppearanceGenericConfiguration();
        CurrentSessionStatusMode = model.CurrentSessionStatusMode;
    }

    #endregion
}
