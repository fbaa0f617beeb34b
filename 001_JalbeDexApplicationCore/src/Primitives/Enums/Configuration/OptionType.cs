/*
 * Names the application's option keys, each pinned to an explicit integer so its number never
 * depends on declaration order. Keys are grouped by feature area into ranges that start on round
 * values: appearance at 1000, language at 2000, order book from 3000, chart from 5000, hotkeys
 * from 6000, time at 7000, watchlist from 8000, Cerberus from 9000, workspace from 10000, screener
 * from 11000, overlay clocks from 12000, the chart trading panel from 13000 and its theme colors
 * from 14000. Within each range the values run on without gaps, so a new key takes the next free
 * number of its area. The System import supplies the Obsolete attribute used on seven order book
 * keys.
 */
using System;

namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

/// <summary>
/// The underlying type is int by default, which holds every value here; the largest is 14011. C#
/// allows casting any int to OptionType, so a number with no declared member still converts but
/// matches no name. Enum.IsDefined is the standard way to tell a declared value from an undeclared
/// one.
/// </summary>
public enum OptionType
{
    /// <summary>
    /// System Options
    /// </summary>
    AppearanceSessionStatusMode = 1000,
    LanguageLanguage = 2000,

    /// <summary>
    /// Orderbook System Options
    /// </summary>
    OrderBookThousandsReduction = 3000,
    /// <summary>
    /// Order book keys run from 3000 to 3092 with no gap and no repeat, obsolete members included,
    /// so the next order book key would be 3093. For the values shown, integer division by 1000
    /// yields the area start: 3015 / 1000 = 3 for the order book, and 10012 / 1000 = 10 for the
    /// workspace.
    /// </summary>
    OrderBookShowBlankTicks = 3001,
    OrderBookShowTicksGrid = 3002,
    OrderBookTicksShape = 3003,
    OrderBookClusterFillStyle = 3004,
    OrderBookDollarMode = 3005,
    OrderBookShowRuler = 3006,
    OrderBookShowGrid = 3007,
    OrderBookFontSize = 3008,
    OrderBookTicksFontSize = 3009,
    OrderBookUseDynamicStep = 3010,
    OrderBookBaseDynamicStep = 3011,
    OrderBookDynamicStepChange = 3012,
    OrderBookInvertPriceStepChange = 3013,
    OrderBookStopLimitRange = 3014,
    OrderBookDensityChangePlaceMarketOrderPercent = 3015,
    OrderBookDensityChangeSignalPercent = 3016,
    OrderBookUseAutoSl = 3017,
    OrderBookUseAutoTp = 3018,
    OrderBookAutoSlRangePercent = 3019,
    OrderBookAutoTpRangePercent = 3020,
    OrderBookBaseValueMultiplier = 3021,

    /// <summary>
    /// Superseded by <see cref="OrderBookGlobalVolumeSettings"/>.
    /// </summary>
    [Obsolete("Superseded by OrderBookGlobalVolumeSettings", false)]
    OrderBookFillVolumeMultiplier = 3022,
    /// <summary>
    /// Passing false to Obsolete makes each use of the member a compiler warning rather than an
    /// error, so code that still references it builds. The member and its number stay declared, so
    /// the value 3023 still converts to a named member.
    /// </summary>
    [Obsolete("Superseded by OrderBookGlobalVolumeSettings", false)]
    OrderBookLargeVolumeMultiplier = 3023,
    [Obsolete("Superseded by OrderBookGlobalVolumeSettings", false)]
    OrderBookExtraLargeVolumeMultiplier = 3024,

    OrderBookBaseValueChangeStep = 3025,
    OrderBookUseBaseValueChangeStepRounding = 3026,
    OrderBookBaseValueMultiplierChangeStep = 3027,

    /// <summary>
    /// Obsolete and live keys alternate by value here because numbering is one running sequence.
    /// 3028, 3029, 3031 and 3033 are obsolete, while 3030 and 3032 are live, and no newer key
    /// reuses an obsolete number.
    /// </summary>
    [Obsolete("Superseded by OrderBookGlobalVolumeSettings", false)]
    OrderBookClusterFillVolumeMultiplier = 3028,
    [Obsolete("Superseded by OrderBookGlobalVolumeSettings", false)]
    OrderBookClusterVisibleVolumeMultiplier = 3029,
    OrderBookClusterTimeInterval = 3030,
    [Obsolete("Superseded by OrderBookGlobalVolumeSettings", false)]
    OrderBookVisibleTickVolumeMultiplier = 3031,
    OrderBookTickSummationPeriod = 3032,
    [Obsolete("Superseded by OrderBookGlobalVolumeSettings", false)]
    OrderBookFilteredTickVolumeMultiplier = 3033,
    OrderBookKlinesLimit = 3034,
    OrderBookGeneratedPresetMathType = 3035,
    OrderBookUsdQuantities = 3036,
    OrderBookCascadeOrders = 3037,
    OrderBookRulerStyle = 3038,
    OrderBookZerosReductionFrom = 3039,
    OrderBookZerosReductionEnabled = 3040,
    OrderBookUseTickSumDelta = 3041,
    OrderBookMouseResponseType = 3042,
    OrderBookUseDepthForCalculation = 3043,
    OrderBookEnableAutomaticCalculation = 3044,
    OrderBookScaleVolumesOnPrecision = 3045,
    OrderBookFillClusterByLargestVolume = 3046,
    OrderBookCancelOrdersAfterPositionClose = 3047,
    OrderBookAllowReversingPositions = 3048,
    OrderBookStopOrderWithAnyKey = 3049,
    OrderBookEternalLevels = 3050,
    OrderBookEntryPriceByBreakeven = 3051,
    OrderBookMaxTickHistoryPreload = 3052,
    OrderBookShowClusterCandleBodyLine = 3053,
    OrderBookNotUsedOption0001 = 3054,
    OrderBookShowClusterInfoTimespan = 3055,
    OrderBookShowClusterInfoDelta = 3056,
    OrderBookShowClusterInfoTotal = 3057,
    OrderBookClusterHighlightBorderStyle = 3058,
    OrderBookPnlStyle = 3059,
    OrderBookTradeQuantitiesPosition = 3060,
    OrderBookPnlPosition = 3061,
    OrderBookBoldRulerFont = 3062,
    OrderBookTrailingStopCallbackRatePercent = 3063,
    OrderBookTrailingStopCallbackRateChangeStep = 3064,
    OrderBookLimitOrderRange = 3065,
    OrderBookCloseOrdersViaClosePositionButton = 3066,
    OrderBookFundingLevelShowWithinMinutes = 3067,
    OrderBookFundingLevelMinPercent = 3068,
    OrderBookShowTickOutline = 3069,
    OrderBookBoldLargeVolumeFont = 3070,
    OrderBookBoldExtraLargeVolumeFont = 3071,
    OrderBookLevelThickness = 3072,
    OrderBookPnlBarStyle = 3073,
    OrderBookUseAutoDollarSl = 3074,
    OrderBookAutoDollarSlAmount = 3075,
    OrderBookShowTradeCounter = 3076,
    OrderBookTradeCounterSeconds = 3077,
    OrderBookShowRayTimeAgeLabel = 3078,
    OrderBookAlwaysShowRulerQuantity = 3079,
    OrderBookShowSlTpPnlBadge = 3080,
    OrderBookSlTpPnlBadgeDisplayMode = 3081,
    OrderBookBreakEvenStopStyle = 3082,
    OrderBookBreakEvenStopOffsetPercent = 3083,
    OrderBookUseAutoCascadeOrders = 3084,
    OrderBookAutoCascadeOrders = 3085,
    /// <summary>
    /// Every Obsolete message in this enum names this key, 3086, as the successor of the seven
    /// obsolete keys 3022, 3023, 3024, 3028, 3029, 3031 and 3033.
    /// </summary>
    OrderBookGlobalVolumeSettings = 3086,
    OrderBookMarketDefaults = 3087,
    OrderBookCascadeStopMarketOrders = 3088,
    OrderBookCopyTickerOnTabClick = 3089,
    OrderBookAutoTpRangeChangeStep = 3090,
    OrderBookAutoSlRangeChangeStep = 3091,
    OrderBookTradeTickSpacingPercent = 3092,

    /// <summary>
    /// Chart System Options
    /// </summary>
    ChartShowCandleBorder = 5000,
    /// <summary>
    /// Chart keys fill 5000 to 5103 as one sequence. The RSI keys (5075–5081), the Stochastic keys
    /// (5091–5096) and the open interest pane keys (5082 and 5090) sit inside that sequence rather
    /// than in ranges of their own, so a new chart key would take 5104.
    /// </summary>
    ChartShowGrid = 5001,
    ChartShowBackgroundSymbolText = 5002,
    ChartPositionIndicatorSide = 5003,
    ChartFontSize = 5004,
    ChartShowScreenerLevels = 5005,
    ChartShowPositions = 5006,
    ChartShowOrders = 5007,
    ChartStatusVolumesAsDollars = 5008,
    ChartSyncCrosshairs = 5009,
    ChartNatrLength = 5010,
    ChartNatrAvgVolLength = 5011,
    ChartNatrAvgType = 5012,
    ChartNatrBoardPosition = 5013,
    ChartNatrThresholdDayVol = 5014,
    ChartNatrThresholdAvgVol = 5015,
    ChartNatrThresholdNatr = 5016,
    ChartNatrCorrPeriod = 5017,
    ChartNatrShowTitles = 5018,
    ChartNatrShowDayVol = 5019,
    ChartNatrShowAvgVol = 5020,
    ChartNatrShowNatr = 5021,
    ChartNatrShowCorr = 5022,
    ChartVolumeProfileIntervals = 5023,
    ChartVolumeProfileMaxWidthRatio = 5024,
    ChartVolumeProfileLookback = 5025,
    ChartVolumeProfileShowLine = 5026,
    ChartVolumeProfileLineThickness = 5027,
    ChartVolumeAggregationMode = 5028,
    ChartAutoLevelsVolumeThresholdCoef = 5029,
    ChartAutoLevelsMinTouches = 5030,
    ChartAutoLevelsMaxLevelDistCoef = 5031,
    ChartHeatmapMinimalVolume = 5032,
    ChartHeatmapVolumeMedian = 5033,
    ChartHeatmapVolumeLiveTime = 5034,
    ChartHeatmapCandleCount = 5035,
    ChartHeatmapVolumeMultiplier = 5036,
    ChartHeatmapMediumQuantityThreshold = 5037,
    ChartHeatmapLargeQuantityThreshold = 5038,
    ChartScreenerDensityPriceLevel = 5039,
    ChartScreenerDensityVolume = 5040,
    ChartScreenerDensityDelta = 5041,
    ChartScreenerDensityErosionTime = 5042,
    ChartScreenerDensityVolatility = 5043,
    ChartShowStatusText = 5044,
    ChartDrawnLinesThickness = 5045,
    ChartAutoLevelsShowPriceText = 5046,
    ChartAutoLevelsShowTouchesText = 5047,
    ChartAutoLevelsShowVolumeText = 5048,
    ChartShowScreenerTextLeft = 5049,
    /// <summary>
    /// This key lacks the Chart prefix of its neighbors, yet its value 5050 places it in the chart
    /// range.
    /// </summary>
    IsPriceLevelEnabledForDrawings = 5050,
    ChartPrecisionShortenFrom = 5051,
    ChartPrecisionShortenFromEnabled = 5052,
    ChartShowStatusOhlc = 5053,
    ChartShowStatusChange = 5054,
    ChartShowStatusVol = 5055,
    ChartShowStatusAvgVol = 5056,
    ChartShowPositionsShortenedLabel = 5057,
    ChartShowOrdersShortenedLabel = 5058,
    ChartShowStatusMarkPrice = 5059,
    ChartShowStatusIndexPrice = 5060,
    ChartAutoLevelsSyncWithOrderbook = 5061,
    ChartAutoScroll = 5062,
    ChartNatrShowFund = 5063,
    ChartNatrShowMarkPrice = 5064,
    ChartNatrShowIndexPrice = 5065,
    ChartNatrShowPrice = 5066,
    ChartCrosshairLineStyle = 5067,
    ChartCrosshairLineThickness = 5068,
    ChartCrosshairTimeRemaining = 5069,
    ChartAutoLevelsDistanceFilterEnabled = 5070,
    ChartAutoLevelsDistanceFilterPercent = 5071,
    ChartShowFilledOrders = 5072,
    ChartShowOrdersHorizontalLine = 5073,
    ChartAllowOrderDrag = 5074,

    /// <summary>
    /// RSI sub-indicator pane options.
    /// </summary>
    ChartRsiPeriod = 5075,
    ChartRsiOverbought = 5076,
    ChartRsiOversold = 5077,
    ChartRsiPaneHeight = 5078,
    ChartRsiMaEnabled = 5079,
    ChartRsiMaPeriod = 5080,
    ChartRsiMaType = 5081,

    ChartOpenInterestPaneHeight = 5082,

    ChartFavoriteIntervals = 5083,
    ChartAutoTrendsMinTouches = 5084,
    ChartAutoTrendsNotUsedOption0001 = 5085,
    ChartAutoTrendsDistanceFilterEnabled = 5086,
    ChartAutoTrendsDistanceFilterPercent = 5087,
    ChartAutoTrendsTouchToleranceAtr = 5088,

    ChartRulerVolumeAsDollars = 5089,

    ChartOpenInterestHistogramPaneHeight = 5090,

    /// <summary>
    /// Chart Stochastic Oscillator options.
    /// </summary>
    ChartStochasticKPeriod = 5091,
    ChartStochasticDPeriod = 5092,
    ChartStochasticSmoothing = 5093,
    ChartStochasticOverbought = 5094,
    ChartStochasticOversold = 5095,
    ChartStochasticPaneHeight = 5096,

    ChartNatrShowPriceAsDelta = 5097,
    ChartNatrShowPriceAs24hChange = 5098,

    ChartScreenerDensityCombineWithinPercent = 5099,

    ChartDisableCandleAntialiasing = 5100,

    ChartCopyTickerOnTabClick = 5101,

    ChartMouseWheelZoomMode = 5102,

    ChartAutoScaleY = 5103,

    /// <summary>
    /// Hotkey Options
    /// </summary>
    HotkeysGlobal = 6000,
    /// <summary>
    /// The hotkey range holds nine keys, 6000 to 6008, with HotkeysGlobal at the range start and
    /// the other eight named by panel or area.
    /// </summary>
    HotkeysCommonOrderBook = 6001,
    HotkeysOrderBook = 6002,
    HotkeysTicksCluster = 6003,
    HotkeysTradeTicks = 6004,
    HotkeysCommonChart = 6005,
    HotkeysChart = 6006,
    HotkeysScreener = 6007,
    HotkeysWatchlist = 6008,

    /// <summary>
    /// Time Options
    /// </summary>
    TimeTimeZone = 7000,

    /// <summary>
    /// Watchlist System Options
    /// </summary>
    WatchlistFontSize = 8000,
    WatchlistCopyTickerOnClick = 8001,
    WatchlistTimerIntervalSeconds = 8002,

    /// <summary>
    /// Cerberus System Options
    /// </summary>
    CerberusEnableDensityVolumeChangeSignal = 9000,
    /// <summary>
    /// Cerberus keys run from 9000 to 9007; the two enable flags at 9000 and 9001 come before the
    /// two percentages at 9002 and 9003.
    /// </summary>
    CerberusEnableDistanceSignal = 9001,
    CerberusDensityVolumeChangeSignalPercent = 9002,
    CerberusDensityDistanceSignalPercent = 9003,
    CerberusEnableExternalIntegrations = 9004,
    CerberusEnableMcpLocalServer = 9005,
    CerberusMcpLocalServerPort = 9006,
    CerberusMcpLocalBearerToken = 9007,

    /// <summary>
    /// Workspace System Options
    /// </summary>
    WorkspaceAllowedAggregatedExchangesSet = 10000,
    /// <summary>
    /// Workspace keys run from 10000 to 10016 with no gap, and
    /// WorkspaceAllowedAggregatedExchangesSet holds the range start of 10000.
    /// </summary>
    WorkspaceAggregatedSetIncludeChart = 10001,
    WorkspaceAggregatedSetIncludeOrderBook = 10002,
    WorkspaceEnableLevelTriggeredInstrumentHighlight = 10003,
    WorkspaceEnableLevelTriggeredTabHighlight = 10004,
    WorkspaceEnableLevelTriggeredTabOpen = 10005,
    WorkspaceLevelTriggeredHighlightRepeatCount = 10006,
    WorkspaceWindowDisplayMode = 10007,
    WorkspaceAggregatedSetChartPosition = 10008,
    WorkspaceIsBottomPanelHidden = 10009,
    WorkspaceAutoSwitchToAggregatedSetTab = 10010,
    WorkspaceReplaceExistingAggregatedSetTab = 10011,
    WorkspaceAggregatedSetOrderBookCompressionPercent = 10012,
    WorkspaceIsTitleBarHidden = 10013,
    WorkspaceIsChartTopPanelGloballyHidden = 10014,
    WorkspaceAggregatedSetExchangeOrder = 10015,
    WorkspaceAggregatedSetIsFuturesFirstByDefault = 10016,

    /// <summary>
    /// Screener System Options
    /// </summary>
    ScreenerFontSize = 11000,
    /// <summary>
    /// Screener keys run from 11000 to 11007, so the next screener key would be 11008.
    /// </summary>
    ScreenerMediumQuantityThreshold = 11001,
    ScreenerLargeQuantityThreshold = 11002,
    ScreenerSpeakOnDensityNearby = 11003,
    ScreenerSpeakOnRuleAlerts = 11004,
    ScreenerSpeakOnNewDensity = 11005,
    ScreenerTtsVoiceName = 11006,
    ScreenerMaxDensityMergeDistance = 11007,

    /// <summary>
    /// Overlay Clocks Options
    /// </summary>
    OverlayClocksSpeakOnHourTransition = 12000,
    OverlayClocksSpeakOnFiveMinBeforeFunding = 12001,
    OverlayClocksSpeakOnFifteenMinBeforeFunding = 12002,
    OverlayClocksSpeakOnFiveMinTransition = 12003,
    OverlayClocksSpeakOnFourHourTransition = 12004,
    OverlayClocksMinutesBeforeEvent = 12005,
    OverlayClocksTtsVoiceName = 12006,
    /// <summary>
    /// The spoken-text keys 12007–12011 follow the member order of OverlayClockEventType: hour,
    /// five-minute, four-hour, five minutes before funding, then fifteen minutes before funding.
    /// The speak-on flags at 12000–12004 do not follow it, since 12001 and 12002 are the funding
    /// events and 12003 is the five-minute transition. No single offset maps an event to its key
    /// across both groups.
    /// </summary>
    OverlayClocksSpokenTextHourTransition = 12007,
    OverlayClocksSpokenTextFiveMinTransition = 12008,
    OverlayClocksSpokenTextFourHourTransition = 12009,
    OverlayClocksSpokenTextFiveMinBeforeFunding = 12010,
    OverlayClocksSpokenTextFifteenMinBeforeFunding = 12011,
    OverlayClocksTimeFontFamily = 12012,
    OverlayClocksTimeFontSize = 12013,
    OverlayClocksPairFontFamily = 12014,
    OverlayClocksPairFontSize = 12015,
    /// <summary>
    /// From 12016 to 12030 each clock event has three consecutive keys, for voice mode, sound file
    /// path and sound volume, in OverlayClockEventType order. The voice-mode key is therefore 12016
    /// + 3 × the event's enum value: FourHourTransition is 2, giving 12022, with its path at 12023
    /// and its volume at 12024.
    /// </summary>
    OverlayClocksVoiceModeHourTransition = 12016,
    OverlayClocksSoundFilePathHourTransition = 12017,
    OverlayClocksSoundVolumeHourTransition = 12018,
    OverlayClocksVoiceModeFiveMinTransition = 12019,
    OverlayClocksSoundFilePathFiveMinTransition = 12020,
    OverlayClocksSoundVolumeFiveMinTransition = 12021,
    OverlayClocksVoiceModeFourHourTransition = 12022,
    OverlayClocksSoundFilePathFourHourTransition = 12023,
    OverlayClocksSoundVolumeFourHourTransition = 12024,
    OverlayClocksVoiceModeFiveMinBeforeFunding = 12025,
    OverlayClocksSoundFilePathFiveMinBeforeFunding = 12026,
    OverlayClocksSoundVolumeFiveMinBeforeFunding = 12027,
    OverlayClocksVoiceModeFifteenMinBeforeFunding = 12028,
    OverlayClocksSoundFilePathFifteenMinBeforeFunding = 12029,
    OverlayClocksSoundVolumeFifteenMinBeforeFunding = 12030,
    OverlayClocksTickEverySecondUntilEvent = 12031,
    OverlayClocksSecondsBeforeEvent = 12032,
    OverlayClocksTickSoundFilePath = 12033,
    OverlayClocksTickSoundVolume = 12034,
    OverlayClocksTtsVolume = 12035,
    OverlayClocksShowPairUnderClock = 12036,
    OverlayClocksFundingVoiceMinRateEnabled = 12037,
    OverlayClocksFundingVoiceMinRatePercent = 12038,

    /// <summary>
    /// Chart trading panel options.
    /// </summary>
    ChartTradingPanelDefaultOrderType = 13000,
    /// <summary>
    /// Trading panel defaults run from 13000 to 13007. The theme colors that follow take their own
    /// range at 14000 rather than continuing this one.
    /// </summary>
    ChartTradingPanelDefaultConditionalIsLimit = 13001,
    ChartTradingPanelDefaultUnitType = 13002,
    ChartTradingPanelDefaultTpSlEnabled = 13003,
    ChartTradingPanelDefaultReduceOnly = 13004,
    ChartTradingPanelDefaultInSpread = 13005,
    ChartTradingPanelDefaultLeverage = 13006,
    ChartTradingPanelIsPanelOpenByDefault = 13007,

    /// <summary>
    /// Chart trading panel theme colors.
    /// </summary>
    ChartTradingPanelThemeBuyButtonBackground = 14000,
    /// <summary>
    /// Theme color keys run from 14000 to 14011, with the buy and sell button backgrounds first and
    /// the in-spread pair last; 14011 is the largest value in the enum.
    /// </summary>
    ChartTradingPanelThemeSellButtonBackground = 14001,
    ChartTradingPanelThemeButtonForeground = 14002,
    ChartTradingPanelThemePanelBackground = 14003,
    ChartTradingPanelThemePanelBorder = 14004,
    ChartTradingPanelThemeAvailableValueColor = 14005,
    ChartTradingPanelThemeTotalValueColor = 14006,
    ChartTradingPanelThemeLeverageButtonBackground = 14007,
    ChartTradingPanelThemeLeverageButtonText = 14008,
    ChartTradingPanelThemeLeverageButtonBorder = 14009,
    ChartTradingPanelThemeInSpreadBackground = 14010,
    ChartTradingPanelThemeInSpreadText = 14011,
}
