/*
 * Converts a legacy V1 chart configuration, read from snake_case JSON, into the flat option list
 * of the modern chart configuration. MigrateFromLegacyV1 walks the three nested legacy sections in
 * a fixed order: style, then indicators, then screener densities. For each legacy property it asks
 * ConfigurationOptionsMapper.CreateOption to wrap the value together with an OptionType tag. A
 * null section adds nothing, so its options are left out of the result rather than filled with
 * defaults. The method only reads the DTO's own properties and builds a new list and a new result
 * on every call.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

/// <summary>
/// Data transfer object representing the root configuration for a legacy V1 chart.
/// </summary>
public class LegacyV1ChartConfigurationDTO
{
    /// <summary>
    /// Gets or sets the style settings for the chart.
    /// </summary>
    [JsonPropertyName("chart_style")]
    public LegacyV1ChartStyleDTO? ChartStyle { get; set; }

    /// <summary>
    /// Gets or sets the indicators settings for the chart.
    /// </summary>
    [JsonPropertyName("chart_indicators")]
    public LegacyV1ChartIndicatorsDTO? ChartIndicators { get; set; }

    /// <summary>
    /// Gets or sets the screener density display settings for the chart.
    /// </summary>
    [JsonPropertyName("chart_screener_densities")]
    public LegacyV1ChartScreenerDensitiesDTO? ChartScreenerDensities { get; set; }

    /// <summary>
    /// Migrates this legacy V1 configuration to a modern <see cref="ChartConfigurationDTO"/>.
    /// </summary>
    /// <returns>A modern <see cref="ChartConfigurationDTO"/> mapped from the legacy configuration.</returns>
    public ChartConfigurationDTO MigrateFromLegacyV1()
    {
        // The list starts empty and only grows, so when all three sections are missing the
        // migrated configuration still gets a non-null option list, just an empty one.
        var opts = new List<OptionDTO>();

        // Every property inside a present section is a non-nullable value type. A key missing from
        // the legacy JSON therefore still yields false, zero or the enum's default and is emitted
        // as an option. Only a whole missing section drops its options.
        if (ChartStyle != null)
        {
            // Each call pairs one legacy value with the OptionType it will be stored under. This
            // call is the only place the pairing is made, so giving a value a different OptionType
            // changes which modern setting receives it.
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartStyle.ShowCandleBorder, OptionType.ChartShowCandleBorder));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartStyle.ShowGrid, OptionType.ChartShowGrid));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartStyle.ShowBackgroundSymbolText, OptionType.ChartShowBackgroundSymbolText));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartStyle.FontSize, OptionType.ChartFontSize));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartStyle.ShowScreenerLevels, OptionType.ChartShowScreenerLevels));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartStyle.ShowPositions, OptionType.ChartShowPositions));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartStyle.ShowOrders, OptionType.ChartShowOrders));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartStyle.StatusVolumesAsDollars, OptionType.ChartStatusVolumesAsDollars));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartStyle.SyncCrosshairs, OptionType.ChartSyncCrosshairs));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartStyle.PositionIndicatorSide, OptionType.ChartPositionIndicatorSide));
        }

        // The indicators section holds 30 entries, the most of the three. With every section
        // present the list holds 10 + 30 + 5 = 45 options; with only the style section present it
        // holds 10.
        if (ChartIndicators != null)
        {
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.NatrLenght, OptionType.ChartNatrLength));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.NatrAvgVolLenght, OptionType.ChartNatrAvgVolLength));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.NatrAvgType, OptionType.ChartNatrAvgType));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.NatrBoardPosition, OptionType.ChartNatrBoardPosition));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.NatrThresholdDayVol, OptionType.ChartNatrThresholdDayVol));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.NatrThresholdAvgVol, OptionType.ChartNatrThresholdAvgVol));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.NatrThresholdNatr, OptionType.ChartNatrThresholdNatr));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.NatrCorrPeriod, OptionType.ChartNatrCorrPeriod));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.NatrShowTitles, OptionType.ChartNatrShowTitles));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.NatrShowDayVol, OptionType.ChartNatrShowDayVol));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.NatrShowAvgVol, OptionType.ChartNatrShowAvgVol));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.NatrShowNatr, OptionType.ChartNatrShowNatr));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.NatrShowCorr, OptionType.ChartNatrShowCorr));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.NatrShowFund, OptionType.ChartNatrShowFund));
            // From here the legacy names stop matching the option names one to one.
            // HorizontalVolume values feed the ChartVolumeProfile option types, and
            // HorizontalVolumeAggregationMode goes to ChartVolumeAggregationMode. When tracing a
            // setting, search by OptionType rather than by the legacy name.
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.HorizontalVolumeIntervals, OptionType.ChartVolumeProfileIntervals));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.HorizontalVolumeMaxWidthRatio, OptionType.ChartVolumeProfileMaxWidthRatio));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.HorizontalVolumeLookback, OptionType.ChartVolumeProfileLookback));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.HorizontalVolumeShowProfileLine, OptionType.ChartVolumeProfileShowLine));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.HorizontalVolumeProfileLineThickness, OptionType.ChartVolumeProfileLineThickness));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.HorizontalVolumeAggregationMode, OptionType.ChartVolumeAggregationMode));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.AutoLevelsVolumeThresholdCoef, OptionType.ChartAutoLevelsVolumeThresholdCoef));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.AutoLevelsMinTouches, OptionType.ChartAutoLevelsMinTouches));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.AutoLevelsMaxLevelDistCoef, OptionType.ChartAutoLevelsMaxLevelDistCoef));
            // The heatmap pairs also differ by name. HeatmapBaseVolumeCandleCount and
            // HeatmapBaseVolumeMultiplier land on ChartHeatmapCandleCount and
            // ChartHeatmapVolumeMultiplier, and IsHeatmapVolumeMedian lands on
            // ChartHeatmapVolumeMedian.
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.HeatmapMinimalVolume, OptionType.ChartHeatmapMinimalVolume));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.IsHeatmapVolumeMedian, OptionType.ChartHeatmapVolumeMedian));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.HeatmapVolumeLiveTime, OptionType.ChartHeatmapVolumeLiveTime));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.HeatmapBaseVolumeCandleCount, OptionType.ChartHeatmapCandleCount));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.HeatmapBaseVolumeMultiplier, OptionType.ChartHeatmapVolumeMultiplier));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.HeatmapMediumQuantityThreshold, OptionType.ChartHeatmapMediumQuantityThreshold));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartIndicators.HeatmapLargeQuantityThreshold, OptionType.ChartHeatmapLargeQuantityThreshold));
        }

        // The screener density flags are appended last, so when every section is present they are
        // the final five entries of the list.
        if (ChartScreenerDensities != null)
        {
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartScreenerDensities.ShowScreenerDensityPriceLevel, OptionType.ChartScreenerDensityPriceLevel));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartScreenerDensities.ShowScreenerDensityVolume, OptionType.ChartScreenerDensityVolume));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartScreenerDensities.ShowScreenerDensityDelta, OptionType.ChartScreenerDensityDelta));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartScreenerDensities.ShowScreenerDensityErosionTime, OptionType.ChartScreenerDensityErosionTime));
            opts.Add(ConfigurationOptionsMapper.CreateOption(ChartScreenerDensities.ShowScreenerDensityVolatility, OptionType.ChartScreenerDensityVolatility));
        }

        // Only ChartOptions is set here. The list order follows the calls above, so any consumer
        // that depends on position sees style options first, then indicators, then screener
        // densities.
        return new ChartConfigurationDTO { ChartOptions = opts };
    }
}
