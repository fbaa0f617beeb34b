/*
 * Keeps the selected application language as a savable configuration area. Setting `Language` to a
 * new value passes it to `L.Instance.ChangeCurrentLanguage` and then raises
 * `ConfigurationAreaChanged`. `Load` and `Save` convert the value to and from a single-option list
 * in `LanguageConfigurationDTO` through `ConfigurationOptionsMapper`.
 */
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Configurations.Language;

using Language = JalbeDex.ApplicationCore.Localization.Enums.Language;

public class LanguageConfiguration : ILanguageConfigurationSavable
{
    public SavableConfigurationType ConfigurationAreaType { get; } = SavableConfigurationType.Language;

    public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;

    /// <summary>
    /// The `Language` setter raises `ConfigurationAreaChanged` itself, so no handler needs to be
    /// attached here.
    /// </summary>
    public void InitConfigurationAreaChanged()
    {
    }

    private void ChangedLanguageConfiguration()
    {
        ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
    }

    private Language language;

    /// <summary>
    /// Language
    /// </summary>
    public Language Language
    {
        get => language;
        set
        {
            // Assigning the current value returns early, so the language switch and the area event
            // are skipped. For example, a `Reset` while already on English does nothing.
            if (language == value)
                return;

            language = value;

            L.Instance.ChangeCurrentLanguage(language);

            ChangedLanguageConfiguration();
        }
    }

    public void Load(LanguageConfigurationDTO dto)
    {
        // A null DTO or a null option list leaves the current language in place and raises no
        // event.
        if (dto?.LanguageOptions == null)
            return;

        var configOptions = ConfigurationOptionsMapper.OptionsToDictionary(dto.LanguageOptions);

        // The value is assigned through the property, so a loaded language that differs from the
        // current one is applied and announced at once.
        Language = ConfigurationOptionsMapper.GetTypedValue(Language, OptionType.LanguageLanguage,
            configOptions);
    }

    public LanguageConfigurationDTO Save()
    {
        return new LanguageConfigurationDTO
        {
            LanguageOptions =
            [
                ConfigurationOptionsMapper.CreateOption(Language, OptionType.LanguageLanguage)
            ]
        };
    }

    public void Reset()
    {
        // Going through the setter means a reset also switches the active language, unless English
        // is already set.
        Language = Language.English;
    }
}
