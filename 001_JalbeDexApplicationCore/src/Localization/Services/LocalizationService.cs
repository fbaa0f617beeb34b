/*
 * Exposes translated UI text as read-only string properties on the partial class L, one property
 * per TranslationKey member. Each getter is expression-bodied and looks its key up through the
 * Instance indexer on every read, keeping no copy. Whatever that indexer returns at the moment of
 * the read is what the caller sees. Every property carries the LocalizedProperty attribute, and
 * the class derives from NotifyPropertyChangedBase. None of these getters raises a change event,
 * so any refresh of text already read depends on code outside these properties.
 */
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Localization.Notifications;

namespace JalbeDex.ApplicationCore.Localization.Services;

public partial class L : NotifyPropertyChangedBase
{
    /// <summary>
    /// Every property below has the same shape: the property name is the handle callers use, and
    /// the TranslationKey member picks the entry. Two reads of the same property can return
    /// different text if the indexer's result changes between them, because nothing is stored here.
    /// </summary>
    [LocalizedProperty] public string TicksText => Instance[TranslationKey.Ticks];
    [LocalizedProperty] public string VisibleTickVolumeText => Instance[TranslationKey.VisibleTickVolume];
    [LocalizedProperty] public string FilteredTickVolumeText => Instance[TranslationKey.FilteredTickVolume];
    /// <summary>
    /// Property names here usually equal the key name plus a Text suffix, for example
    /// SumUpPeriodText reads SumUpPeriod. The exceptions below are marked where they occur, since a
    /// rename has to touch the property and the key separately.
    /// </summary>
    [LocalizedProperty] public string SumUpPeriodText => Instance[TranslationKey.SumUpPeriod];
    [LocalizedProperty] public string UseTickSumDeltaText => Instance[TranslationKey.UseTickSumDelta];
    [LocalizedProperty] public string ClusterText => Instance[TranslationKey.Cluster];
    [LocalizedProperty] public string ClusterFillLimitText => Instance[TranslationKey.ClusterFillLimit];
    [LocalizedProperty] public string ClusterTimeIntervalText => Instance[TranslationKey.ClusterTimeInterval];
    [LocalizedProperty] public string StyleText => Instance[TranslationKey.Style];
    [LocalizedProperty] public string StopOrderConfigurationText => Instance[TranslationKey.StopOrderConfiguration];
    [LocalizedProperty] public string LimitOrderConfigurationText => Instance[TranslationKey.LimitOrderConfiguration];
    [LocalizedProperty] public string GeneratedPresetConfigurationText => Instance[TranslationKey.GeneratedPresetConfiguration];
    [LocalizedProperty] public string DefaultTradeQuantitiesText => Instance[TranslationKey.DefaultTradeQuantities];
    [LocalizedProperty] public string TradeVolumesText => Instance[TranslationKey.TradeVolumes];
    /// <summary>
    /// The five trading quantity actions pair with keys numbered 1 to 5 in the same order. Adding a
    /// sixth needs both a new TranslationKey member and a matching property, or the reference here
    /// will not compile.
    /// </summary>
    [LocalizedProperty] public string TradingQuantity1ActionText => Instance[TranslationKey.TradingQuantity1Action];
    [LocalizedProperty] public string TradingQuantity2ActionText => Instance[TranslationKey.TradingQuantity2Action];
    [LocalizedProperty] public string TradingQuantity3ActionText => Instance[TranslationKey.TradingQuantity3Action];
    [LocalizedProperty] public string TradingQuantity4ActionText => Instance[TranslationKey.TradingQuantity4Action];
    [LocalizedProperty] public string TradingQuantity5ActionText => Instance[TranslationKey.TradingQuantity5Action];
    [LocalizedProperty] public string CascadeOfOrdersText => Instance[TranslationKey.CascadeOfOrders];
    [LocalizedProperty] public string CascadeOfStopMarketOrdersText => Instance[TranslationKey.CascadeOfStopMarketOrders];
    [LocalizedProperty] public string AutoCascadeOrdersText => Instance[TranslationKey.AutoCascadeOrders];
    [LocalizedProperty] public string UseAutoCascadeOrdersText => Instance[TranslationKey.UseAutoCascadeOrders];
    [LocalizedProperty] public string AutoCascadeOrderQuantityPercentText => Instance[TranslationKey.AutoCascadeOrderQuantityPercent];
    /// <summary>
    /// The two reset hints differ only in scope, one field versus all fields, and read separate
    /// keys. Their texts are independent and are not derived from each other.
    /// </summary>
    [LocalizedProperty] public string ResetFieldToDefaultHintText => Instance[TranslationKey.ResetFieldToDefaultHint];
    [LocalizedProperty] public string ResetAllFieldsToDefaultHintText => Instance[TranslationKey.ResetAllFieldsToDefaultHint];
    [LocalizedProperty] public string ShowBlankTicksText => Instance[TranslationKey.ShowBlankTicks];
    [LocalizedProperty] public string ShowTicksLineText => Instance[TranslationKey.ShowTicksLine];
    [LocalizedProperty] public string ShowTickOutlineText => Instance[TranslationKey.ShowTickOutline];
    [LocalizedProperty] public string ThousandsReductionText => Instance[TranslationKey.ThousandsReduction];
    /// <summary>
    /// This property name does not follow its key: UsePriceMultiplierOrderBookText reads the
    /// UseDollarMode key. Searching for one name will not find the other, so check both when
    /// renaming.
    /// </summary>
    [LocalizedProperty] public string UsePriceMultiplierOrderBookText => Instance[TranslationKey.UseDollarMode];
    [LocalizedProperty] public string ShowRulerText => Instance[TranslationKey.ShowRuler];
    [LocalizedProperty] public string BoldRulerFontText => Instance[TranslationKey.BoldRulerFont];
    [LocalizedProperty] public string InvertPriceStepChangeText => Instance[TranslationKey.InvertPriceStepChange];
    /// <summary>
    /// Unlike its neighbours, ShowGrid has no Text suffix, and its name is identical to its key.
    /// Anything that refers to it by name must use ShowGrid, not ShowGridText.
    /// </summary>
    [LocalizedProperty] public string ShowGrid => Instance[TranslationKey.ShowGrid];
    [LocalizedProperty] public string ScaleVolumesWithStepText => Instance[TranslationKey.ScaleVolumesWithStep];
    [LocalizedProperty] public string EternalLevelsText => Instance[TranslationKey.EternalLevels];
    /// <summary>
    /// From here through PrecisionShortenByText, the keys themselves end in Text. For example,
    /// ShowStatusText reads TranslationKey.ShowStatusText, so property and key names match exactly.
    /// </summary>
    [LocalizedProperty] public string ShowStatusText => Instance[TranslationKey.ShowStatusText];
    /// <summary>
    /// ChartStatusBar sits inside the status group but has no Text suffix on either the property or
    /// the key.
    /// </summary>
    [LocalizedProperty] public string ChartStatusBar => Instance[TranslationKey.ChartStatusBar];
    [LocalizedProperty] public string ShowStatusOhlcText => Instance[TranslationKey.ShowStatusOhlcText];
    [LocalizedProperty] public string ShowStatusChangeText => Instance[TranslationKey.ShowStatusChangeText];
    [LocalizedProperty] public string ShowStatusVolText => Instance[TranslationKey.ShowStatusVolText];
    [LocalizedProperty] public string ShowStatusAvgVolText => Instance[TranslationKey.ShowStatusAvgVolText];
    [LocalizedProperty] public string ShowStatusMarkPriceText => Instance[TranslationKey.ShowStatusMarkPriceText];
    [LocalizedProperty] public string ShowStatusIndexPriceText => Instance[TranslationKey.ShowStatusIndexPriceText];
    [LocalizedProperty] public string DrawnLinesThicknessText => Instance[TranslationKey.DrawnLinesThicknessText];
    [LocalizedProperty] public string PrecisionShortenByText => Instance[TranslationKey.PrecisionShortenByText];
    /// <summary>
    /// These three properties have no Text suffix and share their key's name:
    /// MaxTickHistoryPreload, ShowClusterCandleBodyLine and HighlightLatestColumnTick.
    /// </summary>
    [LocalizedProperty] public string MaxTickHistoryPreload => Instance[TranslationKey.MaxTickHistoryPreload];
    [LocalizedProperty] public string ShowClusterCandleBodyLine => Instance[TranslationKey.ShowClusterCandleBodyLine];
    [LocalizedProperty] public string HighlightLatestColumnTick => Instance[TranslationKey.HighlightLatestColumnTick];
    /// <summary>
    /// ClusterConfigurationText returns to the suffix pattern and reads ClusterConfiguration. The
    /// three ShowClusterInfo properties after it drop the suffix again.
    /// </summary>
    [LocalizedProperty] public string ClusterConfigurationText => Instance[TranslationKey.ClusterConfiguration];
    [LocalizedProperty] public string ShowClusterInfoTotal => Instance[TranslationKey.ShowClusterInfoTotal];
    [LocalizedProperty] public string ShowClusterInfoDelta => Instance[TranslationKey.ShowClusterInfoDelta];
    [LocalizedProperty] public string ShowClusterInfoTimespan => Instance[TranslationKey.ShowClusterInfoTimespan];
    [LocalizedProperty] public string ShowBackgroundSymbolText => Instance[TranslationKey.ShowBackgroundSymbol];
    /// <summary>
    /// This property name does not follow its key: ShowCandlestickBorder reads
    /// ShowChartCandlestickBorder. The key has an extra Chart segment that the property lacks.
    /// </summary>
    [LocalizedProperty] public string ShowCandlestickBorder => Instance[TranslationKey.ShowChartCandlestickBorder];
    [LocalizedProperty] public string DisableCandleAntialiasing => Instance[TranslationKey.DisableCandleAntialiasing];
    /// <summary>
    /// ShowScreenerLevels reads the ShowHideScreenerLevelsVisibility key. The property and key
    /// share only part of their names.
    /// </summary>
    [LocalizedProperty] public string ShowScreenerLevels => Instance[TranslationKey.ShowHideScreenerLevelsVisibility];
    [LocalizedProperty] public string ChartOrderMarkersSection => Instance[TranslationKey.ChartOrderMarkersSection];
    [LocalizedProperty] public string ChartCrosshairSection => Instance[TranslationKey.ChartCrosshairSection];
    /// <summary>
    /// Within the crosshair group, the property and key names match exactly, Text suffix included:
    /// ChartZoomModeText, CrosshairLineStyleText and CrosshairLineThicknessText.
    /// ShowCrosshairTimeRemaining has no suffix.
    /// </summary>
    [LocalizedProperty] public string ChartZoomModeText => Instance[TranslationKey.ChartZoomModeText];
    [LocalizedProperty] public string CrosshairLineStyleText => Instance[TranslationKey.CrosshairLineStyleText];
    [LocalizedProperty] public string CrosshairLineThicknessText => Instance[TranslationKey.CrosshairLineThicknessText];
    [LocalizedProperty] public string ShowCrosshairTimeRemaining => Instance[TranslationKey.ShowCrosshairTimeRemaining];
    /// <summary>
    /// The order and position visibility labels have no Text suffix. Each one reads the key of the
    /// same name.
    /// </summary>
    [LocalizedProperty] public string ShowOrders => Instance[TranslationKey.ShowOrders];
    [LocalizedProperty] public string ShowFilledOrders => Instance[TranslationKey.ShowFilledOrders];
    [LocalizedProperty] public string ShowPositions => Instance[TranslationKey.ShowPositions];
    /// <summary>
    /// The shortened-label variants for positions and orders read keys of their own. Their text is
    /// not derived from ShowPositions or ShowOrders.
    /// </summary>
    [LocalizedProperty] public string ShowPositionsShortenedLabel => Instance[TranslationKey.ShowPositionsShortenedLabel];
    [LocalizedProperty] public string ShowOrdersShortenedLabel => Instance[TranslationKey.ShowOrdersShortenedLabel];
    /// <summary>
    /// The two dollar-volume options, one for the status bar and one for the ruler, are separate
    /// keys. Each can be translated differently.
    /// </summary>
    [LocalizedProperty] public string StatusVolumesAsDollars => Instance[TranslationKey.StatusVolumesAsDollars];
    [LocalizedProperty] public string RulerVolumeAsDollars => Instance[TranslationKey.RulerVolumeAsDollars];
    /// <summary>
    /// The toggle-bottom-panel action, its hint and the hide-bottom-panel label use three separate
    /// keys. They are not built from one another.
    /// </summary>
    [LocalizedProperty] public string ToggleBottomPanelVisibilityActionText => Instance[TranslationKey.ToggleBottomPanelVisibilityAction];
    [LocalizedProperty] public string ToggleBottomPanelVisibilityHintText => Instance[TranslationKey.ToggleBottomPanelVisibilityHint];
    [LocalizedProperty] public string HideBottomPanelText => Instance[TranslationKey.HideBottomPanel];
    [LocalizedProperty] public string CreateNewScreenerText => Instance[TranslationKey.CreateNewScreener];
    [LocalizedProperty] public string CreateNewAlertText => Instance[TranslationKey.CreateNewAlert];
    [LocalizedProperty] public string CreateNewWatchlistText => Instance[TranslationKey.CreateNewWatchlist];
    /// <summary>
    /// SyncCrosshairs, AutoScroll and ChartAutoScaleY have no Text suffix and match their keys by
    /// name.
    /// </summary>
    [LocalizedProperty] public string SyncCrosshairs => Instance[TranslationKey.SyncCrosshairs];
    [LocalizedProperty] public string AutoScroll => Instance[TranslationKey.AutoScroll];
    [LocalizedProperty] public string ChartAutoScaleY => Instance[TranslationKey.ChartAutoScaleY];
    [LocalizedProperty] public string TradeTickSpacingText => Instance[TranslationKey.TradeTickSpacing];
    [LocalizedProperty] public string CancelOrdersAfterPositionCloseText => Instance[TranslationKey.CancelOrdersAfterPositionClose];
    /// <summary>
    /// AllowReversingPositionsText reads a key that itself ends in Text. Most neighbouring
    /// properties drop the suffix from their key.
    /// </summary>
    [LocalizedProperty] public string AllowReversingPositionsText => Instance[TranslationKey.AllowReversingPositionsText];
    [LocalizedProperty] public string CloseOrdersViaClosePositionButtonText => Instance[TranslationKey.CloseOrdersViaClosePositionButton];
    [LocalizedProperty] public string BreakevenPositionEntryPriceText => Instance[TranslationKey.BreakevenPositionEntryPrice];
    [LocalizedProperty] public string StopOrderRangeText => Instance[TranslationKey.StopOrderRange];
    [LocalizedProperty] public string LimitOrderRangeText => Instance[TranslationKey.LimitOrderRange];
    [LocalizedProperty] public string TickRenderTypeText => Instance[TranslationKey.TickRenderType];
    /// <summary>
    /// Both order book default keys keep the Text suffix, so these property and key names match
    /// exactly.
    /// </summary>
    [LocalizedProperty] public string OrderBookVolumeThresholdsText => Instance[TranslationKey.OrderBookVolumeThresholdsText];
    [LocalizedProperty] public string OrderBookDefaultsByExchangeMarketText => Instance[TranslationKey.OrderBookDefaultsByExchangeMarketText];
    [LocalizedProperty] public string TickClusterRenderTypeText => Instance[TranslationKey.TickClusterRenderType];
    [LocalizedProperty] public string ClusterHighlightBorderStyle => Instance[TranslationKey.ClusterHighlightBorderStyle];
    [LocalizedProperty] public string RulerStyleText => Instance[TranslationKey.RulerStyle];
    /// <summary>
    /// The level thickness and PnL bar style keys end in Text, while the PnL style key in between
    /// does not. Check each key name individually here rather than assuming a pattern.
    /// </summary>
    [LocalizedProperty] public string OrderBookLevelThicknessText => Instance[TranslationKey.OrderBookLevelThicknessText];
    [LocalizedProperty] public string OrderBookPnlStyleText => Instance[TranslationKey.OrderBookPnlStyle];
    [LocalizedProperty] public string OrderBookPnlBarStyleText => Instance[TranslationKey.OrderBookPnlBarStyleText];
    [LocalizedProperty] public string OrderBookTradeQuantitiesPositionText => Instance[TranslationKey.OrderBookTradeQuantitiesPosition];
    [LocalizedProperty] public string OrderBookPnlPositionText => Instance[TranslationKey.OrderBookPnlPosition];
    [LocalizedProperty] public string TradeByMouseResponseTypeText => Instance[TranslationKey.TradeByMouseResponseType];
    [LocalizedProperty] public string FontSizeText => Instance[TranslationKey.FontSize];
    [LocalizedProperty] public string TicksFontSizeText => Instance[TranslationKey.TicksFontSize];
    [LocalizedProperty] public string FontFamilyText => Instance[TranslationKey.FontFamily];
    /// <summary>
    /// This property name does not follow its key: DensityChangePlaceStopMarketOrderPercentText
    /// reads DensityChangePlaceMarketOrderPercent. The key has no Stop segment.
    /// </summary>
    [LocalizedProperty] public string DensityChangePlaceStopMarketOrderPercentText => Instance[TranslationKey.DensityChangePlaceMarketOrderPercent];
    [LocalizedProperty] public string DensityChangeSignalPercentText => Instance[TranslationKey.DensityChangeSignalPercent];
    /// <summary>
    /// The stop-loss and take-profit range properties are listed percent first, then change step.
    /// Note that the step pair is ordered take-profit before stop-loss.
    /// </summary>
    [LocalizedProperty] public string AutoSlRangePercentText => Instance[TranslationKey.AutoSlRangePercent];
    [LocalizedProperty] public string AutoTpRangePercentText => Instance[TranslationKey.AutoTpRangePercent];
    [LocalizedProperty] public string AutoTpRangeChangeStepText => Instance[TranslationKey.AutoTpRangeChangeStep];
    [LocalizedProperty] public string AutoSlRangeChangeStepText => Instance[TranslationKey.AutoSlRangeChangeStep];
    [LocalizedProperty] public string AutoDollarSlText => Instance[TranslationKey.AutoDollarSl];
    /// <summary>
    /// The trade counter toggle and its seconds setting read separate keys. The unit wording lives
    /// in the TradeCounterSeconds entry.
    /// </summary>
    [LocalizedProperty] public string ShowTradeCounterText => Instance[TranslationKey.ShowTradeCounter];
    [LocalizedProperty] public string TradeCounterSecondsText => Instance[TranslationKey.TradeCounterSeconds];
    [LocalizedProperty] public string FavoriteIntervalsText => Instance[TranslationKey.FavoriteIntervals];
    [LocalizedProperty] public string TradingPanelTooltipText => Instance[TranslationKey.TradingPanelTooltip];
    /// <summary>
    /// The trading panel labels share the TradingPanel prefix on both property and key. This covers
    /// the tooltip, both order types, total, margin and fee.
    /// </summary>
    [LocalizedProperty] public string TradingPanelOrderTypeLimitText => Instance[TranslationKey.TradingPanelOrderTypeLimit];
    [LocalizedProperty] public string TradingPanelOrderTypeMarketText => Instance[TranslationKey.TradingPanelOrderTypeMarket];
    [LocalizedProperty] public string TradingPanelTotalText => Instance[TranslationKey.TradingPanelTotal];
    [LocalizedProperty] public string TradingPanelMarginText => Instance[TranslationKey.TradingPanelMargin];
    [LocalizedProperty] public string TradingPanelFeeText => Instance[TranslationKey.TradingPanelFee];
    /// <summary>
    /// BuyActionText reads BuyAction and follows the usual Text suffix pattern.
    /// </summary>
    [LocalizedProperty] public string BuyActionText => Instance[TranslationKey.BuyAction];
}
