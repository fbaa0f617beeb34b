/*
 * Exposes read-only string properties on the partial class L, each returning what Instance yields
 * when indexed with one TranslationKey member. The properties cover trading panel labels, chart
 * trading panel settings, order line and stop options, funding, quantity, base value and precision
 * settings, watchlist and hotkey reset prompts, hotkey groups and sections, and appearance and
 * order book labels. Each getter is expression-bodied, so the lookup runs again on every read and
 * this part of the class stores nothing. Every property carries LocalizedProperty, and this part
 * adds no fields, methods or change notifications of its own.
 */
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Localization.Services;

public partial class L : NotifyPropertyChangedBase
{
    /// <summary>
    /// Indexes Instance rather than this, so any L object gives the same text as Instance for a
    /// given key. The key is written out explicitly, so renaming the property does not change which
    /// text is returned, and renaming the key does not rename the property.
    /// </summary>
    [LocalizedProperty]
    public string SellActionText => Instance[TranslationKey.SellAction];

    [LocalizedProperty]
    public string TradingPanelSizeText => Instance[TranslationKey.TradingPanelSize];

    /// <summary>
    /// This getter and the next three label conditional orders: the order type, its trigger price,
    /// and the limit and market sub-options. Each one maps to the key of the same name without the
    /// Text suffix.
    /// </summary>
    [LocalizedProperty]
    public string TradingPanelOrderTypeConditionalText => Instance[TranslationKey.TradingPanelOrderTypeConditional];

    [LocalizedProperty]
    public string TradingPanelTriggerPriceText => Instance[TranslationKey.TradingPanelTriggerPrice];

    /// <summary>
    /// Wrapped over two lines only for length. It is still an expression-bodied getter evaluated on
    /// each read, exactly like the single-line ones.
    /// </summary>
    [LocalizedProperty]
    public string TradingPanelConditionalSubLimitText =>
        Instance[TranslationKey.TradingPanelConditionalSubLimit];

    [LocalizedProperty]
    public string TradingPanelConditionalSubMarketText =>
        Instance[TranslationKey.TradingPanelConditionalSubMarket];

    /// <summary>
    /// Two separate keys serve the in-spread control, one for its tooltip and one for its label.
    /// Changing one text leaves the other as it was.
    /// </summary>
    [LocalizedProperty]
    public string TradingPanelInSpreadTooltipText =>
        Instance[TranslationKey.TradingPanelInSpreadTooltip];

    [LocalizedProperty]
    public string TradingPanelInSpreadLabelText => Instance[TranslationKey.TradingPanelInSpreadLabel];

    /// <summary>
    /// TpSl is used as it stands, and its key carries the same spelling. The take-profit and
    /// stop-loss labels that follow have keys of their own.
    /// </summary>
    [LocalizedProperty]
    public string TradingPanelTpSlText => Instance[TranslationKey.TradingPanelTpSl];

    [LocalizedProperty]
    public string TradingPanelTakeProfitText => Instance[TranslationKey.TradingPanelTakeProfit];

    [LocalizedProperty]
    public string TradingPanelStopLossText => Instance[TranslationKey.TradingPanelStopLoss];

    [LocalizedProperty]
    public string TradingPanelReduceOnlyText => Instance[TranslationKey.TradingPanelReduceOnly];

    [LocalizedProperty]
    public string TradingPanelBuyLongText => Instance[TranslationKey.TradingPanelBuyLong];

    [LocalizedProperty]
    public string TradingPanelSellShortText => Instance[TranslationKey.TradingPanelSellShort];

    /// <summary>
    /// The tooltip and popup title keys end in Tooltip and Title, and the property only adds Text
    /// after them.
    /// </summary>
    [LocalizedProperty]
    public string TradingPanelPickPriceTooltipText =>
        Instance[TranslationKey.TradingPanelPickPriceTooltip];

    [LocalizedProperty]
    public string TradingPanelLeveragePopupTitleText =>
        Instance[TranslationKey.TradingPanelLeveragePopupTitle];

    [LocalizedProperty]
    public string TradingPanelSectionText => Instance[TranslationKey.TradingPanelSection];

    /// <summary>
    /// The ChartTradingPanel properties from here to the selected button background each map to the
    /// key with the same name minus the trailing Text.
    /// </summary>
    [LocalizedProperty]
    public string ChartTradingPanelBackgroundText =>
        Instance[TranslationKey.ChartTradingPanelBackground];

    [LocalizedProperty]
    public string ChartTradingPanelBorderText => Instance[TranslationKey.ChartTradingPanelBorder];

    [LocalizedProperty]
    public string ChartTradingPanelBuyButtonText => Instance[TranslationKey.ChartTradingPanelBuyButton];

    [LocalizedProperty]
    public string ChartTradingPanelSellButtonText => Instance[TranslationKey.ChartTradingPanelSellButton];

    [LocalizedProperty]
    public string ChartTradingPanelLeverageBackgroundText =>
        Instance[TranslationKey.ChartTradingPanelLeverageBackground];

    [LocalizedProperty]
    public string ChartTradingPanelInSpreadBackgroundText =>
        Instance[TranslationKey.ChartTradingPanelInSpreadBackground];

    [LocalizedProperty]
    public string ChartTradingPanelSeparatorText => Instance[TranslationKey.ChartTradingPanelSeparator];

    /// <summary>
    /// The doubled suffix comes from adding Text to the key ChartTradingPanelText, which already
    /// ends in Text once. The same pattern produces HighlightedTextText below.
    /// </summary>
    [LocalizedProperty]
    public string ChartTradingPanelTextText => Instance[TranslationKey.ChartTradingPanelText];

    [LocalizedProperty]
    public string ChartTradingPanelHighlightedTextText =>
        Instance[TranslationKey.ChartTradingPanelHighlightedText];

    [LocalizedProperty]
    public string ChartTradingPanelCheckBoxBorderText =>
        Instance[TranslationKey.ChartTradingPanelCheckBoxBorder];

    [LocalizedProperty]
    public string ChartTradingPanelCheckBoxTickText =>
        Instance[TranslationKey.ChartTradingPanelCheckBoxTick];

    [LocalizedProperty]
    public string ChartTradingPanelButtonAccentText =>
        Instance[TranslationKey.ChartTradingPanelButtonAccent];

    [LocalizedProperty]
    public string ChartTradingPanelButtonSelectedBackgroundText =>
        Instance[TranslationKey.ChartTradingPanelButtonSelectedBackground];

    /// <summary>
    /// Order line and drag options for the chart. The property names and their keys differ only by
    /// the added Text.
    /// </summary>
    [LocalizedProperty]
    public string ChartShowOrdersHorizontalLineText =>
        Instance[TranslationKey.ChartShowOrdersHorizontalLine];

    [LocalizedProperty] 
    public string ChartAllowOrderDragText => 
        Instance[TranslationKey.ChartAllowOrderDrag];

    /// <summary>
    /// The stop-order and trailing-stop labels that follow sit beside the chart options but use
    /// their own keys, not ChartTradingPanel ones.
    /// </summary>
    [LocalizedProperty]
    public string StopOrderWithAnyKeyText => Instance[TranslationKey.StopOrderWithAnyKey];

    [LocalizedProperty]
    public string TrailingStopCallbackRatePercentText =>
        Instance[TranslationKey.TrailingStopCallbackRatePercent];

    [LocalizedProperty]
    public string TrailingStopCallbackRateChangeStepText =>
        Instance[TranslationKey.TrailingStopCallbackRateChangeStep];

    /// <summary>
    /// This starts the funding level labels: a configuration heading, then two settings labels.
    /// </summary>
    [LocalizedProperty]
    public string FundingLevelConfigurationText => Instance[TranslationKey.FundingLevelConfiguration];

    [LocalizedProperty]
    public string FundingLevelShowWithinMinutesText =>
        Instance[TranslationKey.FundingLevelShowWithinMinutes];

    [LocalizedProperty]
    public string FundingLevelMinPercentText => Instance[TranslationKey.FundingLevelMinPercent];

    /// <summary>
    /// The quantity, klines and base value labels run from here to DefaultTradeQuantityText. Each
    /// one is a direct key lookup with no formatting or arguments.
    /// </summary>
    [LocalizedProperty]
    public string TradingQuantityTypeText => Instance[TranslationKey.TradingQuantityType];

    [LocalizedProperty]
    public string CustomTradingQuantityText => Instance[TranslationKey.CustomTradingQuantity];

    [LocalizedProperty]
    public string KlinesLimitText => Instance[TranslationKey.KlinesLimit];

    [LocalizedProperty]
    public string BaseValueMultiplierText => Instance[TranslationKey.BaseValueMultiplier];

    [LocalizedProperty]
    public string BaseValueMultiplierChangeStepText =>
        Instance[TranslationKey.BaseValueMultiplierChangeStep];

    [LocalizedProperty]
    public string UseBaseValueChangeStepRoundingText =>
        Instance[TranslationKey.UseBaseValueChangeStepRounding];

    [LocalizedProperty]
    public string UseDepthForCalculationText => Instance[TranslationKey.UseDepthForCalculation];

    [LocalizedProperty]
    public string EnableAutomaticCalculationText =>
        Instance[TranslationKey.EnableAutomaticCalculation];

    [LocalizedProperty]
    public string BaseValueChangeStepText => Instance[TranslationKey.BaseValueChangeStep];

    [LocalizedProperty]
    public string BaseValueText => Instance[TranslationKey.BaseValue];

    [LocalizedProperty]
    public string CalculationTypeText => Instance[TranslationKey.CalculationType];

    [LocalizedProperty]
    public string DefaultTradeQuantityText => Instance[TranslationKey.DefaultTradeQuantity];

    /// <summary>
    /// The dynamic precision heading and its three setting labels. Each text is fetched on its own,
    /// so translating the heading does not affect the settings labels.
    /// </summary>
    [LocalizedProperty]
    public string DynamicPrecisionConfigurationText =>
        Instance[TranslationKey.DynamicPrecisionConfiguration];

    [LocalizedProperty]
    public string UseDynamicPrecisionText => Instance[TranslationKey.UseDynamicPrecision];

    [LocalizedProperty]
    public string BaseDynamicPrecisionText => Instance[TranslationKey.BaseDynamicPrecision];

    [LocalizedProperty]
    public string DynamicPrecisionChangeText => Instance[TranslationKey.DynamicPrecisionChange];

    /// <summary>
    /// The property name is exactly the key name, with no Text added. Callers name this one by its
    /// Header suffix.
    /// </summary>
    [LocalizedProperty]
    public string ResetWatchlistPresetsHeader =>
        Instance[TranslationKey.ResetWatchlistPresetsHeader];

    /// <summary>
    /// The key already ends in Text, so property and key share one name here. A search for the name
    /// finds both.
    /// </summary>
    [LocalizedProperty]
    public string ResetWatchlistPresetsText => Instance[TranslationKey.ResetWatchlistPresetsText];

    [LocalizedProperty]
    public string ResetWatchlistTooltip => Instance[TranslationKey.ResetWatchlistTooltip];

    /// <summary>
    /// The revert-hotkeys trio follows the same Header, Text and Tooltip naming as the watchlist
    /// reset trio above, with one key per part.
    /// </summary>
    [LocalizedProperty]
    public string RevertHotkeysHeader => Instance[TranslationKey.RevertHotkeysHeader];

    [LocalizedProperty]
    public string RevertHotkeysText => Instance[TranslationKey.RevertHotkeysText];

    [LocalizedProperty]
    public string RevertHotkeysTooltip => Instance[TranslationKey.RevertHotkeysTooltip];

    /// <summary>
    /// Hotkey group names, one per area. They are separate keys from the HotkeysCategory and
    /// HotkeysSection texts further down.
    /// </summary>
    [LocalizedProperty]
    public string GlobalHotkeysText => Instance[TranslationKey.GlobalHotkeys];

    [LocalizedProperty]
    public string OrderBookHotkeysText => Instance[TranslationKey.OrderBookHotkeys];

    [LocalizedProperty]
    public string TickerClusterHotkeysText => Instance[TranslationKey.TickerClusterHotkeys];

    [LocalizedProperty]
    public string OrderBookControlHotkeysText => Instance[TranslationKey.OrderBookControlHotkeys];

    [LocalizedProperty]
    public string TradeTicksHotkeysText => Instance[TranslationKey.TradeTicksHotkeys];

    [LocalizedProperty]
    public string ChartHotkeysText => Instance[TranslationKey.ChartHotkeys];

    /// <summary>
    /// The three HotkeysCategory texts are distinct keys from the HotkeysSection texts that start
    /// at HotkeysSectionOrderBookControlText.
    /// </summary>
    [LocalizedProperty]
    public string HotkeysCategoryGeneralText => Instance[TranslationKey.HotkeysCategoryGeneral];

    [LocalizedProperty]
    public string HotkeysCategoryOrderBookText => Instance[TranslationKey.HotkeysCategoryOrderBook];

    [LocalizedProperty]
    public string HotkeysCategoryChartsText => Instance[TranslationKey.HotkeysCategoryCharts];

    /// <summary>
    /// The HotkeysSection getters run to HotkeysSectionTradingText. Each one maps to the key of the
    /// same name minus Text.
    /// </summary>
    [LocalizedProperty]
    public string HotkeysSectionOrderBookControlText =>
        Instance[TranslationKey.HotkeysSectionOrderBookControl];

    [LocalizedProperty]
    public string HotkeysSectionOrderBookSettingsText =>
        Instance[TranslationKey.HotkeysSectionOrderBookSettings];

    [LocalizedProperty]
    public string HotkeysSectionTradingTicksText =>
        Instance[TranslationKey.HotkeysSectionTradingTicks];

    [LocalizedProperty]
    public string HotkeysSectionLimitOrdersText =>
        Instance[TranslationKey.HotkeysSectionLimitOrders];

    [LocalizedProperty]
    public string HotkeysSectionMarketOrdersText =>
        Instance[TranslationKey.HotkeysSectionMarketOrders];

    [LocalizedProperty]
    public string HotkeysSectionStopOrdersText => Instance[TranslationKey.HotkeysSectionStopOrders];

    [LocalizedProperty]
    public string HotkeysSectionLevelsText => Instance[TranslationKey.HotkeysSectionLevels];

    [LocalizedProperty]
    public string HotkeysSectionChartControlText =>
        Instance[TranslationKey.HotkeysSectionChartControl];

    [LocalizedProperty]
    public string HotkeysSectionDrawingsText => Instance[TranslationKey.HotkeysSectionDrawings];

    [LocalizedProperty]
    public string HotkeysSectionIndicatorsText => Instance[TranslationKey.HotkeysSectionIndicators];

    [LocalizedProperty]
    public string HotkeysSectionScreenerSyncText =>
        Instance[TranslationKey.HotkeysSectionScreenerSync];

    [LocalizedProperty]
    public string HotkeysSectionOrdersAndPositionsText =>
        Instance[TranslationKey.HotkeysSectionOrdersAndPositions];

    [LocalizedProperty]
    public string HotkeysSectionTradingText => Instance[TranslationKey.HotkeysSectionTrading];

    /// <summary>
    /// The name matches the key exactly, with no Text suffix, like the Header and Tooltip
    /// properties above.
    /// </summary>
    [LocalizedProperty]
    public string AppearanceConfigurationGroupName =>
        Instance[TranslationKey.AppearanceConfigurationGroupName];

    /// <summary>
    /// The AppearanceSection getters map to keys named without the trailing Text. The exception is
    /// AppearanceApplicationTabName, which is placed among them and matches its key exactly.
    /// </summary>
    [LocalizedProperty]
    public string AppearanceSectionGeneralText =>
        Instance[TranslationKey.AppearanceSectionGeneral];

    [LocalizedProperty]
    public string AppearanceSectionProfitAndLossText =>
        Instance[TranslationKey.AppearanceSectionProfitAndLoss];

    [LocalizedProperty]
    public string AppearanceSectionVolumePanelText =>
        Instance[TranslationKey.AppearanceSectionVolumePanel];

    [LocalizedProperty]
    public string AppearanceSectionCandlesText => Instance[TranslationKey.AppearanceSectionCandles];

    [LocalizedProperty]
    public string AppearanceSectionHeatmapText => Instance[TranslationKey.AppearanceSectionHeatmap];

    [LocalizedProperty]
    public string AppearanceSectionChartScreenerText =>
        Instance[TranslationKey.AppearanceSectionChartScreener];

    [LocalizedProperty]
    public string AppearanceSectionVolumesText => Instance[TranslationKey.AppearanceSectionVolumes];

    [LocalizedProperty]
    public string AppearanceSectionStatusBarText =>
        Instance[TranslationKey.AppearanceSectionStatusBar];

    /// <summary>
    /// Named after its key, with no Text added.
    /// </summary>
    [LocalizedProperty]
    public string AppearanceApplicationTabName => 
        Instance[TranslationKey.AppearanceApplicationTabName];

    [LocalizedProperty]
    public string AppearanceSectionOrderBookDepthText =>
        Instance[TranslationKey.AppearanceSectionOrderBookDepth];

    [LocalizedProperty]
    public string AppearanceSectionTicksText =>
        Instance[TranslationKey.AppearanceSectionTicks];

    [LocalizedProperty]
    public string AppearanceSectionClustersText =>
        Instance[TranslationKey.AppearanceSectionClusters];

    [LocalizedProperty]
    public string AppearanceSectionRulerText =>
        Instance[TranslationKey.AppearanceSectionRuler];

    [LocalizedProperty]
    public string AppearanceSectionDensitiesText =>
        Instance[TranslationKey.AppearanceSectionDensities];

    [LocalizedProperty]
    public string AppearanceSectionPairsAndValuesText =>
        Instance[TranslationKey.AppearanceSectionPairsAndValues];

    [LocalizedProperty]
    public string AppearanceSectionOverlayClocksText =>
        Instance[TranslationKey.AppearanceSectionOverlayClocks];

    /// <summary>
    /// The overlay clock text colour labels follow the AppearanceSectionOverlayClocks heading. Each
    /// maps to its key minus Text.
    /// </summary>
    [LocalizedProperty]
    public string OverlayClockTimeTextColorText =>
        Instance[TranslationKey.OverlayClockTimeTextColor];

    [LocalizedProperty]
    public string OverlayClockPairTextColorText =>
        Instance[TranslationKey.OverlayClockPairTextColor];

    /// <summary>
    /// From here to the end the keys already end in Text, so each property name equals its key
    /// name, and no second Text is appended.
    /// </summary>
    [LocalizedProperty]
    public string OrderBookPriceText => 
        Instance[TranslationKey.OrderBookPriceText];

    [LocalizedProperty]
    public string OrderBookVolumeText =>
        Instance[TranslationKey.OrderBookVolumeText];

    [LocalizedProperty]
    public string OrderBookLargeVolumeText =>
        Instance[TranslationKey.OrderBookLargeVolumeText];

    [LocalizedProperty]
    public string OrderBookExtraLargeVolumeText =>
        Instance[TranslationKey.OrderBookExtraLargeVolumeText];

    [LocalizedProperty]
    public string OrderBookBoldRoundNumbersText =>
        Instance[TranslationKey.OrderBookBoldRoundNumbersText];

    /// <summary>
    /// The two bold font labels use keys without the OrderBook prefix, yet still end in Text like
    /// the rest of this group.
    /// </summary>
    [LocalizedProperty]
    public string BoldLargeVolumeFontText =>
        Instance[TranslationKey.BoldLargeVolumeFontText];

    [LocalizedProperty]
    public string BoldExtraLargeVolumeFontText =>
        Instance[TranslationKey.BoldExtraLargeVolumeFontText];

    [LocalizedProperty]
    public string OrderBookRulerText =>
        Instance[TranslationKey.OrderBookRulerText];

    [LocalizedProperty]
    public string OrderBookLevelText =>
        Instance[TranslationKey.OrderBookLevelText];

    /// <summary>
    /// The tick bid and ask labels are separate keys, so each side's text changes on its own.
    /// </summary>
    [LocalizedProperty]
    public string OrderBookTickBidText =>
        Instance[TranslationKey.OrderBookTickBidText];

    [LocalizedProperty]
    public string OrderBookTickAskText =>
        Instance[TranslationKey.OrderBookTickAskText];

    /// <summary>
    /// The cluster row labels are the last getters in this part of L. They follow the same
    /// name-equals-key pattern as the order book labels above.
    /// </summary>
    [LocalizedProperty]
    public string OrderBookClusterBidRowText =>
        Instance[TranslationKey.OrderBookClusterBidRowText];

    [LocalizedProperty]
    public string OrderBookClusterAskRowText =>
        Instance[TranslationKey.OrderBookClusterAskRowText];
}
