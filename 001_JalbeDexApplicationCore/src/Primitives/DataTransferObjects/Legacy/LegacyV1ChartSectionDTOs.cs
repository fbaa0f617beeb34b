/*
 * Describes how older saved chart settings are laid out in JSON. It covers one indicator group
 * with NATR, horizontal volume, auto level and heatmap fields, and one group of screener density
 * display flags. Each property binds to a fixed snake_case key, so the keys, not the C# names,
 * decide which stored values are read.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

/// <summary>
/// Flat bag of chart indicator settings. The regions only group fields by feature; nothing here
/// validates ranges, so any value in the JSON is accepted as is.
/// </summary>
public class LegacyV1ChartIndicatorsDTO
{
	/// <summary>
	/// Renaming a C# property is harmless, but changing a key string stops older saved files from
	/// filling that property, which then keeps its default.
	/// </summary>
	[JsonPropertyName("natr_length")]
	public int NatrLenght { get; set; }

	[JsonPropertyName("natr_avg_volume_length")]
	public int NatrAvgVolLenght { get; set; }

	[JsonPropertyName("natr_average_type")]
	public NatrAverageType NatrAvgType { get; set; }

	[JsonPropertyName("natr_board_position")]
	public NatrBoardPosition NatrBoardPosition { get; set; }

	[JsonPropertyName("natr_day_threshold_volume")]
	public int NatrThresholdDayVol { get; set; }

	[JsonPropertyName("natr_avg_threshold_volume")]
	public int NatrThresholdAvgVol { get; set; }

	[JsonPropertyName("natr_natr_threshold")]
	public double NatrThresholdNatr { get; set; }

	/// <summary>
	/// The key says threshold while the property is named as a period; the key is what must match
	/// stored data.
	/// </summary>
	[JsonPropertyName("natr_corr_threshold")]
	public int NatrCorrPeriod { get; set; }

	[JsonPropertyName("natr_show_titles")]
	public bool NatrShowTitles { get; set; }

	[JsonPropertyName("natr_show_day_volume")]
	public bool NatrShowDayVol { get; set; }

	[JsonPropertyName("natr_show_average_volume")]
	public bool NatrShowAvgVol { get; set; }

	[JsonPropertyName("natr_show_natr")]
	public bool NatrShowNatr { get; set; }

	[JsonPropertyName("natr_show_corr")]
	public bool NatrShowCorr { get; set; }

	[JsonPropertyName("natr_show_fund")]
	public bool NatrShowFund { get; set; }

	#region Horizontal Volume

	/// <summary>
	/// Horizontal volume profile settings; the ratio and thickness are doubles, while the interval
	/// and lookback counts are whole numbers.
	/// </summary>
	[JsonPropertyName("horizontal_volume_intervals")]
	public int HorizontalVolumeIntervals { get; set; }

	[JsonPropertyName("horizontal_volume_max_width_ratio")]
	public double HorizontalVolumeMaxWidthRatio { get; set; }

	[JsonPropertyName("horizontal_volume_lookback")]
	public int HorizontalVolumeLookback { get; set; }

	[JsonPropertyName("horizontal_volume_show_profile_line")]
	public bool HorizontalVolumeShowProfileLine { get; set; }

	[JsonPropertyName("horizontal_volume_profile_line_thickness")]
	public double HorizontalVolumeProfileLineThickness { get; set; }

	[JsonPropertyName("horizontal_volume_aggregation_mode")]
	public VolumeAggregationMode HorizontalVolumeAggregationMode { get; set; }

	#endregion

	#region Auto Levels

	[JsonPropertyName("auto_levels_volume_threshold_coef")]
	public double AutoLevelsVolumeThresholdCoef { get; set; }

	[JsonPropertyName("auto_levels_min_touches")]
	public int AutoLevelsMinTouches { get; set; }

	[JsonPropertyName("auto_levels_max_level_dist_coef")]
	public double AutoLevelsMaxLevelDistCoef { get; set; }

	#endregion

	#region Heatmap

	/// <summary>
	/// Heatmap volume thresholds use decimal, unlike the double coefficients above, so stored
	/// values are read as exact decimals.
	/// </summary>
	[JsonPropertyName("heatmap_minimal_volume")]
	public decimal HeatmapMinimalVolume { get; set; }

	[JsonPropertyName("heatmap_volume_median")]
	public bool IsHeatmapVolumeMedian { get; set; }

	[JsonPropertyName("heatmap_volume_live_time")]
	public int HeatmapVolumeLiveTime { get; set; }

	[JsonPropertyName("heatmap_base_volume_candle_count")]
	public int HeatmapBaseVolumeCandleCount { get; set; }

	[JsonPropertyName("heatmap_base_volume_multiplier")]
	public decimal HeatmapBaseVolumeMultiplier { get; set; }

	[JsonPropertyName("heatmap_medium_quantity_threshold")]
	public decimal HeatmapMediumQuantityThreshold { get; set; }

	[JsonPropertyName("heatmap_large_quantity_threshold")]
	public decimal HeatmapLargeQuantityThreshold { get; set; }

	#endregion
}

/// <summary>
/// Represents screener density settings for different data types.
/// </summary>
public class LegacyV1ChartScreenerDensitiesDTO
{
	/// <summary>
	/// Every flag is a plain bool, so a key absent from the JSON leaves that display switched off.
	/// </summary>
	[JsonPropertyName("show_density_price_level")]
	public bool ShowScreenerDensityPriceLevel { get; set; }

	[JsonPropertyName("show_density_volume")]
	public bool ShowScreenerDensityVolume { get; set; }

	[JsonPropertyName("show_density_delta")]
	public bool ShowScreenerDensityDelta { get; set; }

	[JsonPropertyName("show_density_erosion_time")]
	public bool ShowScreenerDensityErosionTime { get; set; }

	[JsonPropertyName("show_density_volatility")]
	public bool ShowScreenerDensityVolatility { get; set; }
}
