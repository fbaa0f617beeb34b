using JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;
using JalbeDex.ApplicationCore.Primitives.Enums.Screener;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using Xunit;

namespace JalbeDex.Tests.ApplicationCore;

public class LegacyScreenerMigrationTests
{
    [Fact]
    public void Legacy_v2_screener_settings_become_per_market_settings_with_rules_under_their_saved_keys()
    {
        var legacy = new LegacyV2ScreenerConfigurationDTO
        {
            LegacyV2GenericScreenerConfiguration = new LegacyV2GenericScreenerConfigurationDTO { OnlySpot = true },
            LegacyV2NotificationsConfiguration = new LegacyV2NotificationsConfigurationDTO
            {
                NatrThresholdEnabled = true,
                NatrThreshold = 3m,
                DensityNearbyThreshold = 0.5m,
            },
        };

        var exchanges = legacy.MigrateFromLegacyV2().ScreenerOptions.Exchanges;

        var binance = exchanges[(int)CommonExchangeType.Binance];
        Assert.True(binance[(int)MarketType.Spot].Enabled);
        Assert.False(binance[(int)MarketType.Futures].Enabled);

        // The saved rule keys are the rule type's numbers: Natr is 0 and DensityNearby 9.
        var rules = binance[(int)MarketType.Spot].Notifications.Rules;
        Assert.Equal(0, (int)NotificationRuleType.Natr);
        Assert.Equal(9, (int)NotificationRuleType.DensityNearby);
        Assert.True(rules[0].Enabled);
        Assert.Equal(3m, rules[0].Threshold);
        Assert.False(rules[9].Enabled);
        Assert.Equal(0.5m, rules[9].Threshold);
    }
}
