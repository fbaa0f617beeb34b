using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using Xunit;

namespace JalbeDex.Tests.ApplicationCore;

public class LegacyScreenerMigrationTests
{
    [Fact]
    public void Legacy_v2_screener_settings_load_as_per_market_settings_with_their_notification_rules()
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

        var screener = new ScreenerGenericConfiguration();
        screener.Load(legacy.MigrateFromLegacyV2());

        // OnlySpot = true enables the Binance spot market and leaves Binance futures disabled.
        var spot = screener.GetMarketConfiguration(CommonExchangeType.Binance, MarketType.Spot)!;
        Assert.True(spot.IsEnabled);
        Assert.False(screener.GetMarketConfiguration(CommonExchangeType.Binance, MarketType.Futures)!.IsEnabled);

        // The saved rules are keyed by rule type; each lands on its own setting.
        Assert.True(spot.NatrThresholdEnabled);
        Assert.Equal(3m, spot.NatrThreshold);
        // The legacy file set only the density value, so its value carries over while its enabled
        // flag stays off.
        Assert.False(spot.DensityNearbyThresholdEnabled);
        Assert.Equal(0.5m, spot.DensityNearbyThreshold);
    }
}
