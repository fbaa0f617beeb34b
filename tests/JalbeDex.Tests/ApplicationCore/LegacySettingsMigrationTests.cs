using System.Text.Json;
using JalbeDex.ApplicationCore.Configurations.Chart;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using Xunit;

namespace JalbeDex.Tests.ApplicationCore;

public class LegacySettingsMigrationTests
{
    [Fact]
    public void A_version_1_settings_file_migrates_through_version_2_to_the_current_shape()
    {
        var legacy = JsonSerializer.Deserialize<LegacyV1ConfigurationDTO>(
            """{"version":1,"language_configuration":{"language_id":1},"chart_configuration":{"chart_style":{"show_grid":false,"font_size":14}}}""")!;

        // Each step reports through its out list the settings areas it changed; v1 goes to v2,
        // then v2 goes to the current shape.
        var current = legacy.MigrateFromLegacyV1(out var v1Areas).MigrateFromLegacyV2(out var v2Areas);

        Assert.Contains(SavableConfigurationType.Language, v1Areas);
        Assert.Contains(SavableConfigurationType.ChartGeneric, v1Areas);
        // The v2 step reports only the screener area, although this file has no screener settings.
        Assert.Equal([SavableConfigurationType.ScreenerGeneric], v2Areas);

        var languageOptions = ConfigurationOptionsMapper.OptionsToDictionary(current.LanguageConfiguration!.LanguageOptions);
        // language_id 1 in the v1 file must come out as Russian; English is only the fallback when
        // the option is absent.
        Assert.Equal(Language.Russian, ConfigurationOptionsMapper.GetTypedValue(Language.English, OptionType.LanguageLanguage, languageOptions));

        var chart = new ChartGenericConfiguration();
        chart.Load(current.ChartConfiguration);
        Assert.False(chart.ShowGrid);
        Assert.Equal(14, chart.FontSize);
    }
}
