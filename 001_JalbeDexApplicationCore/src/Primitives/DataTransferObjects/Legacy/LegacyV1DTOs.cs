/*
 * Reads version 1 configuration JSON and converts it into the LegacyV2ConfigurationDTO shape. Each
 * section is nullable, so a document may carry only some of them. Migration copies sections whose
 * layout did not change as they are, and converts the four that did through each section's own
 * MigrateFromLegacyV1.
 */
using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.ApplicationCore.Localization.Enums;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

/// <summary>
/// Nine nullable sections in all: some use current DTO types, some V1 types, and the screener
/// section a V2 type.
/// </summary>
public class LegacyV1ServerConfigurationDTO
{
    [JsonPropertyName("appearance_configuration")]
    public AppearanceConfigurationDTO? AppearanceConfiguration { get; set; }

    [JsonPropertyName("language_configuration")]
    public LegacyV1LanguageConfigurationDTO? LanguageConfiguration { get; set; }

    [JsonPropertyName("orderbook_configuration")]
    public LegacyV1OrderBookConfigurationDTO? OrderBookConfiguration { get; set; }

    [JsonPropertyName("orderbook_pairs_configuration")]
    public OrderBookPairsConfigurationDTO? OrderBookPairsConfiguration { get; set; }

    [JsonPropertyName("chart_configuration")]
    public LegacyV1ChartConfigurationDTO? ChartConfiguration { get; set; }

    [JsonPropertyName("hotkey_configuration")]
    public HotkeyConfigurationDTO? HotkeyConfiguration { get; set; }

    [JsonPropertyName("theme_configuration")]
    public ThemeConfigurationDTO? ThemeConfiguration { get; set; }

    [JsonPropertyName("screener_configuration")]
    public LegacyV2ScreenerConfigurationDTO? ScreenerConfiguration { get; set; }

    [JsonPropertyName("cerberus_generic_configuration")]
    public LegacyV1CerberusGenericConfigurationDTO? CerberusGenericConfiguration { get; set; }
}
public class LegacyV1ConfigurationDTO : LegacyV1ServerConfigurationDTO
{
    [JsonPropertyName("synchronized")]
    public bool Synchronized { get; set; }

    /// <summary>
    /// Stays 1 when the JSON has no "version" key, because the deserializer keeps the initializer's
    /// value.
    /// </summary>
    [JsonPropertyName("version")]
    public int Version { get; set; } = 1;

    /// <summary>
    /// The out set is fixed at five areas, whichever sections were actually present or null.
    /// </summary>
    public LegacyV2ConfigurationDTO MigrateFromLegacyV1(out HashSet<SavableConfigurationType> areasToMigrate)
    {
        areasToMigrate = new HashSet<SavableConfigurationType>
        {
            SavableConfigurationType.Appearance,
            SavableConfigurationType.Language,
            SavableConfigurationType.OrderBookGeneric,
            SavableConfigurationType.ChartGeneric,
            SavableConfigurationType.CerberusGeneric
        };

        // The null-conditional calls turn an absent V1 section into a null V2 section instead of
        // throwing. Appearance, pairs, hotkey, theme and screener sections are passed through as
        // the same object references.
        return new LegacyV2ConfigurationDTO
        {
            AppearanceConfiguration = this.AppearanceConfiguration,
            LanguageConfiguration = this.LanguageConfiguration?.MigrateFromLegacyV1(),
            OrderBookConfiguration = this.OrderBookConfiguration?.MigrateFromLegacyV1(),
            OrderBookPairsConfiguration = this.OrderBookPairsConfiguration,
            ChartConfiguration = this.ChartConfiguration?.MigrateFromLegacyV1(),
            HotkeyConfiguration = this.HotkeyConfiguration,
            ThemeConfiguration = this.ThemeConfiguration,
            ScreenerConfiguration = this.ScreenerConfiguration,
            CerberusGenericConfiguration = this.CerberusGenericConfiguration?.MigrateFromLegacyV1()
        };
    }
}
/// <summary>
/// Stores the language as a single enum value; with no "language_id" key it is the enum's default
/// value.
/// </summary>
public class LegacyV1LanguageConfigurationDTO
{
    [JsonPropertyName("language_id")]
    public Language Language { get; set; }

    /// <summary>
    /// Wraps the one stored language in a one-element option list, built by
    /// ConfigurationOptionsMapper.CreateOption with OptionType.LanguageLanguage.
    /// </summary>
    public LanguageConfigurationDTO MigrateFromLegacyV1()
    {
        return new LanguageConfigurationDTO
        {
            LanguageOptions = [
                ConfigurationOptionsMapper.CreateOption(Language, OptionType.LanguageLanguage)
            ]
        };
    }
}
