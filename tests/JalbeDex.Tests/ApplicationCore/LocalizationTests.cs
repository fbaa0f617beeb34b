/*
 * Checks the shared localizer singleton: its default English lookups, and how loading and
 * resetting a LanguageConfiguration switch the language, raise LocalizationChanged and
 * PropertyChanged, and round-trip the chosen option through Save.
 */
using JalbeDex.ApplicationCore.Configurations.Language;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Chart;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using Xunit;

namespace JalbeDex.Tests.ApplicationCore;

// L.Instance is shared, so every test that switches the language sits in this one class.
public class LocalizationTests
{
    [Fact]
    public void Lookup_gives_the_default_english_text_and_marks_a_key_without_text()
    {
        Assert.Equal("Apply", L.Instance[TranslationKey.Apply]);
        Assert.Equal("Time font family", L.Instance.OverlayClocksTimeFontFamilyText);
        // A key with no text of its own is expected to come back as the marker string "[None"
        // rather than as an empty string.
        Assert.Equal("[None", L.Instance[TranslationKey.None]);
    }

    [Fact]
    public void Loading_the_language_setting_switches_the_localizer_and_saves_back()
    {
        var configuration = new LanguageConfiguration();
        var notified = 0;
        void OnChanged() => notified++;
        // The handler is removed in finally so the singleton does not keep counting changes in
        // later tests.
        L.Instance.LocalizationChanged += OnChanged;
        try
        {
            configuration.Load(new LanguageConfigurationDTO
            {
                LanguageOptions = [ConfigurationOptionsMapper.CreateOption(Language.Russian, OptionType.LanguageLanguage)]
            });

            Assert.Equal(Language.Russian, L.Instance.CurrentLanguage);
            Assert.Equal(1, notified);
            // After the switch to Russian, this key is still expected to read "Apply".
            Assert.Equal("Apply", L.Instance[TranslationKey.Apply]);

            var saved = ConfigurationOptionsMapper.OptionsToDictionary(configuration.Save().LanguageOptions!);
            // The English default is returned only when the option is absent, so getting Russian
            // back shows that Save wrote out the loaded value.
            Assert.Equal(Language.Russian, ConfigurationOptionsMapper.GetTypedValue(Language.English, OptionType.LanguageLanguage, saved));
        }
        finally
        {
            // Reset restores English and raises a second notification; running it in finally keeps
            // a failed assertion from leaving the singleton in Russian for later tests.
            configuration.Reset();
            L.Instance.LocalizationChanged -= OnChanged;
        }

        Assert.Equal(Language.English, L.Instance.CurrentLanguage);
        Assert.Equal(2, notified);
    }

    [Fact]
    public void Switching_the_language_renotifies_the_position_side_preset_name()
    {
        var preset = new PositionIndicatorSideConfigurationModel(PositionIndicatorSide.Right);
        var changed = new List<string?>();
        preset.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        var configuration = new LanguageConfiguration();

        configuration.Load(new LanguageConfigurationDTO
        {
            LanguageOptions = [ConfigurationOptionsMapper.CreateOption(Language.Russian, OptionType.LanguageLanguage)]
        });
        configuration.Reset();

        // There is one "Name" change per language switch: one when Load sets Russian and one when
        // Reset returns to English.
        Assert.Equal(new[] { "Name", "Name" }, changed);
    }
}
