/*
 * Converts a version 3 configuration payload into the current ConfigurationDTO and reports which
 * areas changed shape. Every section is assigned across directly, except hotkeys, which go through
 * the legacy hotkey conversion.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

public class LegacyV3ConfigurationDTO : LegacyV3ServerConfigurationDTO
{
    [JsonPropertyName("synchronized")]
    public bool Synchronized { get; set; }

    [JsonPropertyName("version")]
    public int Version { get; set; } = 3;

    public ConfigurationDTO MigrateFromLegacyV3(out HashSet<SavableConfigurationType> areasToMigrate)
    {
        // The returned set always holds only Hotkeys, because that is the one section this
        // conversion rebuilds.
        areasToMigrate = [];
        areasToMigrate.Add(SavableConfigurationType.Hotkeys);

        // A null legacy hotkey section stays null in the result because of the null-conditional
        // call.
        return new ConfigurationDTO
        {
            AppearanceConfiguration = AppearanceConfiguration,
            LanguageConfiguration = LanguageConfiguration,
            OrderBookConfiguration = OrderBookConfiguration,
            OrderBookPairsConfiguration = OrderBookPairsConfiguration,
            ChartConfiguration = ChartConfiguration,
            HotkeyConfiguration = HotkeyConfiguration?.MigrateFromLegacyV3(),
            ThemeConfiguration = ThemeConfiguration,
            ScreenerConfiguration = ScreenerConfiguration,
            CerberusGenericConfiguration = CerberusGenericConfiguration,
            WatchlistConfiguration = WatchlistConfiguration
        };
    }
}
