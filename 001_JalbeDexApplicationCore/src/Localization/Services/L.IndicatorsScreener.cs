/*
 * Returns display strings for the order book, PnL panel, watchlists, the NATR board, RSI and
 * Stochastic indicators, volume profile and the screener as read-only properties of this part of
 * the partial class L. Each property is an expression-bodied getter that passes one TranslationKey
 * member to the Instance indexer and returns the result. Nothing is stored here, so every read
 * repeats the lookup. Every property carries LocalizedProperty, and the class derives from
 * NotifyPropertyChangedBase, but nothing in this part raises a change notification itself. Adding
 * a string means adding a TranslationKey member and a property here that names it.
 */
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Utilities;


namespace JalbeDex.ApplicationCore.Localization.Services;

public partial class L : NotifyPropertyChangedBase
{
    /// <summary>
    /// Combined-orders buy label for the order book. Like every member below, the getter hands back
    /// whatever the indexer yields for its key, and this code adds no fallback or null check.
    /// </summary>
    [LocalizedProperty]
    public string OrderBookCombinedOrdersBuyText => Instance[TranslationKey.OrderBookCombinedOrdersBuyText];

    /// <summary>
    /// Differs from the buy label above only in the key it passes, so swapping the two key members
    /// would swap the buy and sell wording without any compile error.
    /// </summary>
    [LocalizedProperty]
    public string OrderBookCombinedOrdersSellText => Instance[TranslationKey.OrderBookCombinedOrdersSellText];

    [LocalizedProperty]
    public string PnlPanelStyleText => Instance[TranslationKey.PnlPanelStyleText];

    /// <summary>
    /// From here the property name keeps a Text suffix that the key drops: PnlPanelBackgroundText
    /// reads TranslationKey.PnlPanelBackground. A search by property name therefore won't find the
    /// key, and renaming one side leaves the other unchanged.
    /// </summary>
    [LocalizedProperty]
    public string PnlPanelBackgroundText => Instance[TranslationKey.PnlPanelBackground];

    [LocalizedProperty]
    public string PnlPanelBorderText => Instance[TranslationKey.PnlPanelBorder];

    [LocalizedProperty]
    public string ConfigurationText => Instance[TranslationKey.Configuration];

    [LocalizedProperty]
    public string EnableMagnetText => Instance[TranslationKey.EnableMagnet];

    [LocalizedProperty]
    public string RemoveAllFiguresText => Instance[TranslationKey.RemoveAllFigures];

    [LocalizedProperty]
    public string IndicatorsText => Instance[TranslationKey.Indicators];

    [LocalizedProperty]
    public string IndicatorsConfigurationText => Instance[TranslationKey.IndicatorsConfigurationText];

    [LocalizedProperty]
    public string SelectIndicatorsText => Instance[TranslationKey.SelectIndicatorsText];

    [LocalizedProperty]
    public string IndicatorSelectedText => Instance[TranslationKey.IndicatorSelectedText];

    [LocalizedProperty]
    public string CreateText => Instance[TranslationKey.Create];

    [LocalizedProperty]
    public string ClearText => Instance[TranslationKey.Clear];

    [LocalizedProperty]
    public string FiltersText => Instance[TranslationKey.Filters];

    [LocalizedProperty]
    public string AppliedText => Instance[TranslationKey.Applied];

    [LocalizedProperty]
    public string NewWatchlistText => Instance[TranslationKey.NewWatchlist];

    [LocalizedProperty]
    public string AddToWatchlistGroupText => Instance[TranslationKey.AddToWatchlistGroupText];

    [LocalizedProperty]
    public string RemoveAllWatchlistGroupsText => Instance[TranslationKey.RemoveAllWatchlistGroups];

    /// <summary>
    /// RemoveCurrencyPairText reads the generic Remove key rather than a pair-specific one. Any
    /// other property that reads TranslationKey.Remove shows the same string, and editing that
    /// translation changes all of them together.
    /// </summary>
    [LocalizedProperty]
    public string RemoveCurrencyPairText => Instance[TranslationKey.Remove];

    [LocalizedProperty]
    public string SetOfInstrumentsText => Instance[TranslationKey.SetOfInstruments];

    /// <summary>
    /// The property and the key name this entry differently: SetOfAllExchangesByPairText is backed
    /// by SetOfAggregatedExchanges. When editing translations, look up the key, not the property
    /// name.
    /// </summary>
    [LocalizedProperty]
    public string SetOfAllExchangesByPairText => Instance[TranslationKey.SetOfAggregatedExchanges];

    /// <summary>
    /// NoneWatchlistGroup and WatchlistGroup have no Text suffix, unlike most of their neighbours.
    /// Callers must use these exact names because nothing here maps between the two naming styles.
    /// </summary>
    [LocalizedProperty]
    public string NoneWatchlistGroup => Instance[TranslationKey.NoneWatchlistGroup];

    [LocalizedProperty]
    public string WatchlistGroup => Instance[TranslationKey.WatchlistGroup];

    /// <summary>
    /// NATR board labels start here. Each Natr property reads the key with the same stem, spelled
    /// the same way, through NatrShowPriceAs24hChange. Renaming the enum member and the property
    /// together keeps that pairing easy to follow.
    /// </summary>
    [LocalizedProperty]
    public string NatrLenghtText => Instance[TranslationKey.NatrLenght];

    [LocalizedProperty]
    public string NatrAvgVolLenghtText => Instance[TranslationKey.NatrAvgVolLenght];

    [LocalizedProperty]
    public string NatrAvgTypeText => Instance[TranslationKey.NatrAvgType];

    [LocalizedProperty]
    public string NatrBoardPositionText => Instance[TranslationKey.NatrBoardPosition];

    [LocalizedProperty]
    public string NatrThresholdDayVolText => Instance[TranslationKey.NatrThresholdDayVol];

    [LocalizedProperty]
    public string NatrThresholdAvgVolText => Instance[TranslationKey.NatrThresholdAvgVol];

    [LocalizedProperty]
    public string NatrThresholdNatrText => Instance[TranslationKey.NatrThresholdNatr];

    [LocalizedProperty]
    public string NatrCorrPeriodText => Instance[TranslationKey.NatrCorrPeriod];

    [LocalizedProperty]
    public string NatrShowTitlesText => Instance[TranslationKey.NatrShowTitles];

    [LocalizedProperty]
    public string NatrShowDayVolText => Instance[TranslationKey.NatrShowDayVol];

    [LocalizedProperty]
    public string NatrShowAvgVolText => Instance[TranslationKey.NatrShowAvgVol];

    [LocalizedProperty]
    public string NatrShowNatrText => Instance[TranslationKey.NatrShowNatr];

    [LocalizedProperty]
    public string NatrShowCorrText => Instance[TranslationKey.NatrShowCorr];

    [LocalizedProperty]
    public string NatrShowFundText => Instance[TranslationKey.NatrShowFund];

    [LocalizedProperty]
    public string NatrShowMarkPriceText => Instance[TranslationKey.NatrShowMarkPrice];

    [LocalizedProperty]
    public string NatrShowIndexPriceText => Instance[TranslationKey.NatrShowIndexPrice];

    [LocalizedProperty]
    public string NatrShowPriceText => Instance[TranslationKey.NatrShowPrice];

    [LocalizedProperty]
    public string NatrShowPriceAsDeltaText => Instance[TranslationKey.NatrShowPriceAsDelta];

    [LocalizedProperty]
    public string NatrShowPriceAs24hChangeText => Instance[TranslationKey.NatrShowPriceAs24hChange];

    /// <summary>
    /// Order book, ruler, stop-loss/take-profit badge and break-even labels follow. Grouping in
    /// this file is by position only, and nothing in the code ties a property to a particular
    /// screen.
    /// </summary>
    [LocalizedProperty]
    public string OrderBookShowRayTimeAgeLabelText => Instance[TranslationKey.OrderBookShowRayTimeAgeLabel];

    [LocalizedProperty]
    public string AlwaysShowRulerQuantityText => Instance[TranslationKey.AlwaysShowRulerQuantity];

    [LocalizedProperty]
    public string ShowSlTpPnlBadgeText => Instance[TranslationKey.ShowSlTpPnlBadge];

    [LocalizedProperty]
    public string SlTpPnlBadgeDisplayModeText => Instance[TranslationKey.SlTpPnlBadgeDisplayMode];

    /// <summary>
    /// The four badge colour labels differ only by profit versus loss and background versus text,
    /// in both property and key names. Any valid enum member compiles, so one mistyped key member
    /// would quietly show another colour's label.
    /// </summary>
    [LocalizedProperty]
    public string SlTpPnlBadgeProfitBackgroundColorText => Instance[TranslationKey.SlTpPnlBadgeProfitBackgroundColor];

    [LocalizedProperty]
    public string SlTpPnlBadgeProfitTextColorText => Instance[TranslationKey.SlTpPnlBadgeProfitTextColor];

    [LocalizedProperty]
    public string SlTpPnlBadgeLossBackgroundColorText => Instance[TranslationKey.SlTpPnlBadgeLossBackgroundColor];

    [LocalizedProperty]
    public string SlTpPnlBadgeLossTextColorText => Instance[TranslationKey.SlTpPnlBadgeLossTextColor];

    [LocalizedProperty]
    public string BreakEvenStopStyleText => Instance[TranslationKey.BreakEvenStopStyle];

    [LocalizedProperty]
    public string BreakEvenStopOffsetPercentText => Instance[TranslationKey.BreakEvenStopOffsetPercent];

    /// <summary>
    /// The Text and Hint entries for the futures-first default read two distinct keys. That lets
    /// the label and its hint be translated separately, and each must exist in TranslationKey.
    /// </summary>
    [LocalizedProperty]
    public string AggregatedSetIsFuturesFirstByDefaultText => Instance[TranslationKey.AggregatedSetIsFuturesFirstByDefaultText];

    [LocalizedProperty]
    public string AggregatedSetIsFuturesFirstByDefaultHint => Instance[TranslationKey.AggregatedSetIsFuturesFirstByDefaultHint];

    [LocalizedProperty]
    public string AggregatedSetExchangeReorderHint => Instance[TranslationKey.AggregatedSetExchangeReorderHint];

    // RSI Indicator
    [LocalizedProperty]
    public string RsiText => Instance[TranslationKey.Rsi];

    /// <summary>
    /// The RSI period, overbought, oversold and pane-height labels each read a key named exactly
    /// after the property without its Text suffix.
    /// </summary>
    [LocalizedProperty]
    public string RsiPeriodText => Instance[TranslationKey.RsiPeriod];

    [LocalizedProperty]
    public string RsiOverboughtText => Instance[TranslationKey.RsiOverbought];

    [LocalizedProperty]
    public string RsiOversoldText => Instance[TranslationKey.RsiOversold];

    [LocalizedProperty]
    public string RsiPaneHeightText => Instance[TranslationKey.RsiPaneHeight];

    // RSI MA
    [LocalizedProperty]
    public string RsiMaEnabledText => Instance[TranslationKey.RsiMaEnabled];

    /// <summary>
    /// The moving-average labels for RSI use the RsiMa prefix on both property and key, which keeps
    /// them apart from the plain Rsi entries above.
    /// </summary>
    [LocalizedProperty]
    public string RsiMaPeriodText => Instance[TranslationKey.RsiMaPeriod];

    [LocalizedProperty]
    public string RsiMaTypeText => Instance[TranslationKey.RsiMaType];

    /// <summary>
    /// OpenInterestText sits between the RSI moving-average and Stochastic groups but belongs to
    /// neither. Its position in the class has no effect on the lookup.
    /// </summary>
    [LocalizedProperty]
    public string OpenInterestText => Instance[TranslationKey.OpenInterest];

    // Stochastic Oscillator Indicator
    [LocalizedProperty]
    public string StochasticText => Instance[TranslationKey.Stochastic];

    /// <summary>
    /// The Stochastic K, D, smoothing, threshold and pane-height labels follow the same pattern as
    /// RSI: each key is the property name minus Text.
    /// </summary>
    [LocalizedProperty]
    public string StochasticKPeriodText => Instance[TranslationKey.StochasticKPeriod];

    [LocalizedProperty]
    public string StochasticDPeriodText => Instance[TranslationKey.StochasticDPeriod];

    [LocalizedProperty]
    public string StochasticSmoothingText => Instance[TranslationKey.StochasticSmoothing];

    [LocalizedProperty]
    public string StochasticOverboughtText => Instance[TranslationKey.StochasticOverbought];

    [LocalizedProperty]
    public string StochasticOversoldText => Instance[TranslationKey.StochasticOversold];

    [LocalizedProperty]
    public string StochasticPaneHeightText => Instance[TranslationKey.StochasticPaneHeight];

    // Volume Profile properties
    [LocalizedProperty]
    public string VolumeAggregationModeText => Instance[TranslationKey.VolumeAggregationModeText];

    /// <summary>
    /// The volume profile keys keep the Text suffix, for example VolumeProfileLineThicknessText, so
    /// here the property name and the key name are identical.
    /// </summary>
    [LocalizedProperty]
    public string VolumeProfileLineThicknessText => Instance[TranslationKey.VolumeProfileLineThicknessText];

    [LocalizedProperty]
    public string VolumeProfileShowProfileLineText => Instance[TranslationKey.VolumeProfileShowProfileLineText];

    [LocalizedProperty]
    public string VolumeProfileLookbackText => Instance[TranslationKey.VolumeProfileLookbackText];

    [LocalizedProperty]
    public string VolumeProfileMaxWidthRatioText => Instance[TranslationKey.VolumeProfileMaxWidthRatioText];

    [LocalizedProperty]
    public string VolumeProfileIntervalsText => Instance[TranslationKey.VolumeProfileIntervalsText];

    /// <summary>
    /// ScreenerChartSyncText keeps the Text suffix on its key. The five ShowScreenerDensity
    /// properties below have no suffix, so their property names match their TranslationKey members
    /// exactly.
    /// </summary>
    [LocalizedProperty]
    public string ScreenerChartSyncText => Instance[TranslationKey.ScreenerChartSyncText];

    [LocalizedProperty]
    public string ShowScreenerDensityPriceLevel => Instance[TranslationKey.ShowScreenerDensityPriceLevel];

    [LocalizedProperty]
    public string ShowScreenerDensityVolume => Instance[TranslationKey.ShowScreenerDensityVolume];

    [LocalizedProperty]
    public string ShowScreenerDensityDelta => Instance[TranslationKey.ShowScreenerDensityDelta];

    [LocalizedProperty]
    public string ShowScreenerDensityErosionTime => Instance[TranslationKey.ShowScreenerDensityErosionTime];

    [LocalizedProperty]
    public string ShowScreenerDensityVolatility => Instance[TranslationKey.ShowScreenerDensityVolatility];

    [LocalizedProperty]
    public string ChartScreenerDensityCombineWithinText => Instance[TranslationKey.ChartScreenerDensityCombineWithin];

    [LocalizedProperty]
    public string PositionIndicatorSideText => Instance[TranslationKey.PositionIndicatorSide];

    [LocalizedProperty]
    public string ScreenerTextPositionText => Instance[TranslationKey.ScreenerTextPositionText];

    /// <summary>
    /// AverageType, MedianType and MaxType return label strings, not enum values. They read the
    /// AverageOperationType, MedianOperationType and MaxOperationType keys in that order, and the
    /// property names drop the OperationType part the keys carry.
    /// </summary>
    [LocalizedProperty]
    public string AverageType => Instance[TranslationKey.AverageOperationType];

    [LocalizedProperty]
    public string MedianType => Instance[TranslationKey.MedianOperationType];

    [LocalizedProperty]
    public string MaxType => Instance[TranslationKey.MaxOperationType];

    [LocalizedProperty]
    public string ScreenerFiltersText => Instance[TranslationKey.ScreenerFilters];

    [LocalizedProperty]
    public string ScreenerMinimalVolumeText => Instance[TranslationKey.ScreenerMinimalVolume];

    /// <summary>
    /// HeatmapFilterTitleText sits inside the screener filter block but reads its own
    /// HeatmapFilterTitle key, so it is translated separately from the screener entries.
    /// </summary>
    [LocalizedProperty]
    public string HeatmapFilterTitleText => Instance[TranslationKey.HeatmapFilterTitle];

    [LocalizedProperty]
    public string ScreenerMaxDistanceFromSpreadText => Instance[TranslationKey.ScreenerMaxDistanceFromSpread];

    [LocalizedProperty]
    public string ScreenerMaxDensityMergeDistanceText => Instance[TranslationKey.ScreenerMaxDensityMergeDistance];

    [LocalizedProperty]
    public string ScreenerVolumeLiveTimeSecondsText => Instance[TranslationKey.ScreenerVolumeLiveTimeSeconds];

    [LocalizedProperty]
    public string ScreenerMediumQuantityThresholdText => Instance[TranslationKey.ScreenerMediumQuantityThreshold];

    [LocalizedProperty]
    public string ScreenerLargeQuantityThresholdText => Instance[TranslationKey.ScreenerLargeQuantityThreshold];

    /// <summary>
    /// The hard-coded volume value label and the toggle that enables it read two separate keys,
    /// ScreenerHardcodedVolume and ScreenerUseHardcodedVolume, so the two can be worded
    /// differently.
    /// </summary>
    [LocalizedProperty]
    public string ScreenerHardcodedVolumeText => Instance[TranslationKey.ScreenerHardcodedVolume];

    [LocalizedProperty]
    public string ScreenerUseHardcodedVolumeText => Instance[TranslationKey.ScreenerUseHardcodedVolume];

    [LocalizedProperty]
    public string ScreenerBaseVolumeText => Instance[TranslationKey.ScreenerBaseVolume];

    [LocalizedProperty]
    public string ScreenerOnlySpotText => Instance[TranslationKey.ScreenerOnlySpot];

    [LocalizedProperty]
    public string ScreenerIsVolumeMedianText => Instance[TranslationKey.ScreenerIsVolumeMedian];

    [LocalizedProperty]
    public string ScreenerBaseVolumeCandleCountText => Instance[TranslationKey.ScreenerBaseVolumeCandleCount];

    [LocalizedProperty]
    public string ScreenerBaseVolumeMultiplierText => Instance[TranslationKey.ScreenerBaseVolumeMultiplier];

    [LocalizedProperty]
    public string ScreenerDensityErosionTimeText => Instance[TranslationKey.ScreenerDensityErosionTime];

    [LocalizedProperty]
    public string ScreenerScalpboardNATRText => Instance[TranslationKey.ScreenerScalpboardNATR];

    [LocalizedProperty]
    public string ScreenerScalpboardCorrelationText => Instance[TranslationKey.ScreenerScalpboardCorrelation];

    [LocalizedProperty]
    public string ScreenerFilteredCurrencyPairsText => Instance[TranslationKey.ScreenerFilteredCurrencyPairs];

    [LocalizedProperty]
    public string ScreenerAddFilteredCurrencyPairText => Instance[TranslationKey.ScreenerAddFilteredCurrencyPair];

    [LocalizedProperty]
    public string ScreenerAppliedFilteredCurrencyPairsText => Instance[TranslationKey.ScreenerAppliedFilteredCurrencyPairs];

    /// <summary>
    /// ScreenerAlerts and ScreenerAlertsText are separate properties reading separate keys of the
    /// same names, so they can hold different wording. Choosing the wrong one at a call site still
    /// compiles.
    /// </summary>
    [LocalizedProperty]
    public string ScreenerAlerts => Instance[TranslationKey.ScreenerAlerts];

    [LocalizedProperty]
    public string ScreenerAlertsText => Instance[TranslationKey.ScreenerAlertsText];

    [LocalizedProperty]
    public string ScreenerAlertsIsNotificationsEnabled => Instance[TranslationKey.ScreenerAlertsIsNotificationsEnabled];

    [LocalizedProperty]
    public string ScreenerAlertsDensityNearby => Instance[TranslationKey.ScreenerAlertsDensityNearby];

    /// <summary>
    /// Last entry. ScreenerAlertsNatrThreshold, like the other alert labels here, has no Text
    /// suffix and uses the same lookup through the Instance indexer.
    /// </summary>
    [LocalizedProperty]
    public string ScreenerAlertsNatrThreshold => Instance[TranslationKey.ScreenerAlertsNatrThreshold];
}
