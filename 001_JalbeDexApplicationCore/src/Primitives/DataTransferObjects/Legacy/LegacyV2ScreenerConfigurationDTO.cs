/*
 * Converts a deserialized legacy V2 screener configuration, made of five optional sections, into
 * the current ScreenerConfigurationDTO. MigrateFromLegacyV2 copies the filtered pairs and the font
 * size into global options. It then builds one MarketConfigDTO for Spot and one for Futures on
 * every supported exchange, filling each from the same legacy values, so all exchange and market
 * entries start identical. A final pass turns off Futures everywhere when the legacy setting asked
 * for spot only.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Screener;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy
{

    /// <summary>
    /// Any section may be absent from the stored JSON and then stays null, so the migration checks
    /// each one before reading it.
    /// </summary>
    public class LegacyV2ScreenerConfigurationDTO
    {
        /// <summary>
        /// Gets or sets the LegacyV2GenericScreenerConfiguration.
        /// </summary>
        [JsonPropertyName("generic_screener_configuration")]
        public LegacyV2GenericScreenerConfigurationDTO? LegacyV2GenericScreenerConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the LegacyV2QuantityThresholds.
        /// </summary>
        [JsonPropertyName("quantity_thresholds")]
        public LegacyV2QuantityThresholdsDTO? LegacyV2QuantityThresholds { get; set; }

        /// <summary>
        /// Gets or sets the LegacyV2DynamicScreenerConfiguration.
        /// </summary>
        [JsonPropertyName("dynamic_screener_configuration")]
        public LegacyV2DynamicScreenerConfigurationDTO? LegacyV2DynamicScreenerConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the LegacyV2NotificationsConfiguration.
        /// </summary>
        [JsonPropertyName("notifications_configuration")]
        public LegacyV2NotificationsConfigurationDTO? LegacyV2NotificationsConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the FilteredPairs.
        /// </summary>
        [JsonPropertyName("filtered_pairs")]
        public List<LegacyV2PairDTO>? FilteredPairs { get; set; }

        /// <summary>
        /// Migrates the legacy V2 screener configuration to the new V3 screener configuration.
        /// </summary>
        /// <returns>The migrated screener configuration.</returns>
        public ScreenerConfigurationDTO MigrateFromLegacyV2()
        {
            // A null FilteredPairs stays null in the result rather than becoming an empty list.
            var screenerOptions = new ScreenerOptionsDTO
            {
                GlobalOptions = [],
                FilteredPairs = FilteredPairs?.Select(p => new PairDTO
                {
                    PairSymbol = p.PairSymbol,
                    ExchangeType = p.ExchangeType,
                    MarketType = p.MarketType,
                }).ToList(),
                Exchanges = [],
            };

            // Font size is the only generic setting that becomes a global option; the other
            // generic fields are copied per market into the liquidity config below.
            if (LegacyV2GenericScreenerConfiguration != null)
            {
                screenerOptions.GlobalOptions.Add(
                    ConfigurationOptionsMapper.CreateOption(LegacyV2GenericScreenerConfiguration.FontSize, OptionType.ScreenerFontSize));
            }

            // The migration produces entries only for these exchanges and only for these two
            // market types; other market types get no config.
            var exchanges = ExchangeUtils.JalbeDexScreenerSupportedExchanges;
            var marketTypes = new[] { MarketType.Spot, MarketType.Futures };

            foreach (var exchange in exchanges)
            {
                // Starts an empty per-exchange map keyed by market type, which the inner loop
                // fills with one entry per market.
                screenerOptions.Exchanges[(int)exchange] = [];
                foreach (var marketType in marketTypes)
                {
                    // Every market starts enabled; the OnlySpot pass after the loops is the only
                    // place a market gets disabled.
                    var marketConfig = new MarketConfigDTO
                    {
                        Enabled = true,
                    };

                    // Depends only on the legacy sections, so it is the same on every iteration.
                    // For example, a generic section with all zero values and no dynamic section
                    // gives false and Liquidity stays unset, while MinimalVolume 1000 alone gives
                    // true.
                    bool hasLiquidityData =
                        (LegacyV2GenericScreenerConfiguration != null && (LegacyV2GenericScreenerConfiguration.MinimalVolume != 0 || LegacyV2GenericScreenerConfiguration.MaxDistanceFromSpread != 0 || LegacyV2GenericScreenerConfiguration.VolumeLiveTime != 0)) ||
                        (LegacyV2DynamicScreenerConfiguration != null && (LegacyV2DynamicScreenerConfiguration.IsVolumeMedian || LegacyV2DynamicScreenerConfiguration.BaseVolume5mCandleCount != 0 || LegacyV2DynamicScreenerConfiguration.BaseVolumeMultiplier != 0 || LegacyV2DynamicScreenerConfiguration.DensityErosionTime != 0));

                    if (hasLiquidityData)
                    {
                        // Fields from a missing section come through as null instead of zero,
                        // because of the null-conditional reads.
                        marketConfig.Liquidity = new LiquidityConfigDTO
                        {
                            MinimalVolume = LegacyV2GenericScreenerConfiguration?.MinimalVolume,
                            IsVolumeMedian = LegacyV2DynamicScreenerConfiguration?.IsVolumeMedian,
                            BaseVolume5mCandleCount = LegacyV2DynamicScreenerConfiguration?.BaseVolume5mCandleCount,
                            BaseVolumeMultiplier = LegacyV2DynamicScreenerConfiguration?.BaseVolumeMultiplier,
                            MaxDistanceFromSpread = LegacyV2GenericScreenerConfiguration?.MaxDistanceFromSpread,
                            VolumeLiveTimeSec = LegacyV2GenericScreenerConfiguration?.VolumeLiveTime,
                            DensityErosionTimeSec = LegacyV2DynamicScreenerConfiguration?.DensityErosionTime,
                        };
                    }

                    // Without a thresholds section, MarketOptions is left unset rather than set to
                    // an empty list.
                    if (LegacyV2QuantityThresholds != null)
                    {
                        marketConfig.MarketOptions = new List<OptionDTO>
                        {
                            ConfigurationOptionsMapper.CreateOption(LegacyV2QuantityThresholds.MediumQuantityThreshold, OptionType.ScreenerMediumQuantityThreshold),
                            ConfigurationOptionsMapper.CreateOption(LegacyV2QuantityThresholds.LargeQuantityThreshold, OptionType.ScreenerLargeQuantityThreshold),
                        };
                    }

                    var notify = LegacyV2NotificationsConfiguration;
                    // Notifications are always created. With no legacy notifications section, the
                    // config is disabled and every rule is disabled with a null threshold.
                    marketConfig.Notifications = new NotificationsConfigDTO
                    {
                        Enabled = notify?.IsNotificationsEnabled ?? false,
                        Rules = new Dictionary<int, RuleConfigDTO>
                        {
                            [(int)NotificationRuleType.Natr] = new() { Enabled = notify?.NatrThresholdEnabled ?? false, Threshold = notify?.NatrThreshold },
                            [(int)NotificationRuleType.BtcCorr] = new() { Enabled = notify?.BtcCorrelationThresholdEnabled ?? false, Threshold = notify?.BtcCorrelationThreshold },
                            [(int)NotificationRuleType.RelativeVolume] = new() { Enabled = notify?.RelativeVolumeThresholdEnabled ?? false, Threshold = notify?.RelativeVolumeThreshold },
                            [(int)NotificationRuleType.ChangePercent1h] = new() { Enabled = notify?.MinChangePercent1hEnabled ?? false, Threshold = notify?.MinChangePercent1h },
                            [(int)NotificationRuleType.ChangePercent4h] = new() { Enabled = notify?.MinChangePercent4hEnabled ?? false, Threshold = notify?.MinChangePercent4h },
                            [(int)NotificationRuleType.ChangePercent24h] = new() { Enabled = notify?.MinChangePercent24hEnabled ?? false, Threshold = notify?.MinChangePercent24h },
                            [(int)NotificationRuleType.Volatility] = new() { Enabled = notify?.VolatilityThresholdEnabled ?? false, Threshold = notify?.VolatilityThreshold },
                            [(int)NotificationRuleType.VolatilityExpand] = new() { Enabled = notify?.VolatilityExpandThresholdEnabled ?? false, Threshold = notify?.VolatilityExpandThreshold },
                            [(int)NotificationRuleType.ImpulsePercent] = new() { Enabled = notify?.ImpulsePercentThresholdEnabled ?? false, Threshold = notify?.ImpulsePercentThreshold },
                            [(int)NotificationRuleType.DensityNearby] = new() { Enabled = notify?.DensityNearbyThresholdEnabled ?? false, Threshold = notify?.DensityNearbyThreshold },
                            [(int)NotificationRuleType.NewPair] = new() { Enabled = false, Threshold = null },
                        },
                    };

                    // Each market gets its own MarketConfigDTO instance, so the Futures change
                    // below does not affect Spot.
                    screenerOptions.Exchanges[(int)exchange][(int)marketType] = marketConfig;
                }
            }

            // The comparison with true treats a missing generic section as not spot-only, so
            // Futures stay enabled.
            if (LegacyV2GenericScreenerConfiguration?.OnlySpot == true)
            {
                foreach (var exchange in exchanges)
                {
                    // The lookup finds the Futures entry written in the loop above for every
                    // supported exchange.
                    if (screenerOptions.Exchanges[(int)exchange].TryGetValue((int)MarketType.Futures, out var futures))
                    {
                        futures.Enabled = false;
                    }
                }
            }

            // Only ScreenerOptions is set on the returned configuration.
            return new ScreenerConfigurationDTO
            {
                ScreenerOptions = screenerOptions,
            };
        }

    }
}
