/*
 * Holds fixed lookup tables that pair enum values from the chart, configuration, order book,
 * watchlist and sound areas with TranslationKey values, so a caller can turn a chosen option,
 * hotkey action, watchlist column or filter tag into the key of its localized text. Each table is
 * a private static readonly Dictionary filled by a collection initializer when the class is first
 * touched. A public expression-bodied property returns that same instance on every read. Nothing
 * is computed at call time: callers read a property, then index it or probe it with TryGetValue.
 * Hotkey actions have two parallel tables keyed by the same enum, one for labels and one for
 * hints.
 */
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Enums.Sounds;

namespace JalbeDex.ApplicationCore.Utilities.Mappings;

/// <summary>
/// The runtime runs every field initializer below once, in declaration order, before the first
/// member of the class is used. Each initializer entry becomes a Dictionary.Add call, so a repeated
/// key in any table throws during that run. The failure surfaces as a TypeInitializationException
/// and leaves every property of this class unusable, not only the table with the duplicate.
/// </summary>
public static class TranslationKeyMapper
{
    /// <summary>
    /// Returns the stored dictionary itself, not a copy, so an Add, Remove or indexer assignment
    /// made through this property is seen by every later reader. Indexing an action that has no row
    /// throws KeyNotFoundException, while TryGetValue returns false and leaves the key at its
    /// default value.
    /// </summary>
    public static Dictionary<LegacyCombinedHotkeyAction, TranslationKey> HotkeyTranslations => _hotkeyTranslations;
    /// <summary>
    /// Each action has exactly one label key, so actions that work in two directions or on two
    /// sides take a single key. For example, ChangeDynamicPrecision reads as
    /// IncreaseDynamicPrecisionAction, BuySell as BuyAction, PlaceStopMarketOrders as
    /// PlaceBuyStopMarketOrdersAction, and DensityStopMarket as DensityStopMarketBuyAction. Target
    /// key names are used as they stand; some have no Action suffix, such as IncreaseTimeframe and
    /// ToggleMagnet. The same actions also appear in _hotkeyHintTranslations, so adding an action
    /// here without a hint row makes a hint lookup for it throw.
    /// </summary>
    private static readonly Dictionary<LegacyCombinedHotkeyAction, TranslationKey> _hotkeyTranslations = new()
    {
        {LegacyCombinedHotkeyAction.CenterOrderBook,                TranslationKey.CenterOrderBookAction            },
        {LegacyCombinedHotkeyAction.ChangeDynamicPrecision,         TranslationKey.IncreaseDynamicPrecisionAction   },
        {LegacyCombinedHotkeyAction.ChangeBaseValueModifier,        TranslationKey.IncreaseBaseValueModifierAction  },
        {LegacyCombinedHotkeyAction.ChangeBaseValue,                TranslationKey.IncreaseBaseValueAction          },
        {LegacyCombinedHotkeyAction.BuySell,                        TranslationKey.BuyAction                        },
        {LegacyCombinedHotkeyAction.BuyMarketOrder,                 TranslationKey.BuyMarketOrderAction             },
        {LegacyCombinedHotkeyAction.SellMarketOrder,                TranslationKey.SellMarketOrderAction            },
        {LegacyCombinedHotkeyAction.BuyMarketOrderAllExchanges,     TranslationKey.BuyMarketOrderAllExchangesAction          },
        {LegacyCombinedHotkeyAction.SellMarketOrderAllExchanges,    TranslationKey.SellMarketOrderAllExchangesAction         },
        {LegacyCombinedHotkeyAction.BuySellByPositionQuantity,      TranslationKey.BuyByPositionQuantityAction      },
        {LegacyCombinedHotkeyAction.CascadeOrders,                  TranslationKey.CascadeOrdersAction              },
        {LegacyCombinedHotkeyAction.SetStopLossTakeProfit,          TranslationKey.SetStopLossTakeProfitAction      },
        {LegacyCombinedHotkeyAction.RemoveHoveredLimit,             TranslationKey.RemoveHoveredLimitAction         },
        {LegacyCombinedHotkeyAction.RemoveAllLimitsLocal,           TranslationKey.RemoveAllLimitsLocalAction       },
        {LegacyCombinedHotkeyAction.RemoveAllPositionsLocal,        TranslationKey.RemoveAllPositionsLocalAction    },
        {LegacyCombinedHotkeyAction.RemoveAllLimitsLocalWithoutStops, TranslationKey.RemoveAllLimitsLocalWithoutStopsAction},
        {LegacyCombinedHotkeyAction.PlaceLimitOrderBetterBid,       TranslationKey.PlaceLimitOrderInSpreadBuyAction },
        {LegacyCombinedHotkeyAction.PlaceLimitOrderBetterAsk,       TranslationKey.PlaceLimitOrderInSpreadSellAction},
        {LegacyCombinedHotkeyAction.ReversePosition,                TranslationKey.ReversePositionAction            },
        {LegacyCombinedHotkeyAction.TrailingRuler,                  TranslationKey.TrailingRulerAction              },
        {LegacyCombinedHotkeyAction.PlaceStopMarketOrders,          TranslationKey.PlaceBuyStopMarketOrdersAction   },
        {LegacyCombinedHotkeyAction.PlaceStopLimitOrders,           TranslationKey.PlaceBuyStopLimitOrdersAction    },
        {LegacyCombinedHotkeyAction.SetLevels,                      TranslationKey.SetLevelAction                   },
        {LegacyCombinedHotkeyAction.RemoveAllLevels,                TranslationKey.RemoveAllLevelsAction            },
        {LegacyCombinedHotkeyAction.IncreaseTimeframe,              TranslationKey.IncreaseTimeframe                },
        {LegacyCombinedHotkeyAction.DecreaseTimeframe,              TranslationKey.DecreaseTimeframe                },
        {LegacyCombinedHotkeyAction.SetScreenerLevelsVisibility,    TranslationKey.SetScreenerLevelsVisibility      },
        {LegacyCombinedHotkeyAction.HideLocalIndicator,             TranslationKey.HideLocalIndicator               },
        {LegacyCombinedHotkeyAction.HideLocalVolumes,               TranslationKey.HideLocalVolumes                 },
        {LegacyCombinedHotkeyAction.ToggleTradingUnit,              TranslationKey.ToggleTradingUnitAction          },
        {LegacyCombinedHotkeyAction.TradingQuantity1,               TranslationKey.TradingQuantity1Action           },
        {LegacyCombinedHotkeyAction.TradingQuantity2,               TranslationKey.TradingQuantity2Action           },
        {LegacyCombinedHotkeyAction.TradingQuantity3,               TranslationKey.TradingQuantity3Action           },
        {LegacyCombinedHotkeyAction.TradingQuantity4,               TranslationKey.TradingQuantity4Action           },
        {LegacyCombinedHotkeyAction.TradingQuantity5,               TranslationKey.TradingQuantity5Action           },
        {LegacyCombinedHotkeyAction.ChangeClusterInterval,          TranslationKey.IncreaseClusterIntervalAction    },
        {LegacyCombinedHotkeyAction.DensityStopMarket,              TranslationKey.DensityStopMarketBuyAction       },
        {LegacyCombinedHotkeyAction.DensitySignal,                  TranslationKey.DensityNotifyAction              },
        {LegacyCombinedHotkeyAction.OpenSendSignalPopup,            TranslationKey.OpenSendSignalPopupAction        },
        {LegacyCombinedHotkeyAction.CancelDrawing,                  TranslationKey.CancelDrawingAction              },
        {LegacyCombinedHotkeyAction.UndoDrawingAction,              TranslationKey.UndoDrawingAction                },
        {LegacyCombinedHotkeyAction.RedoDrawingAction,              TranslationKey.RedoDrawingAction                },
        {LegacyCombinedHotkeyAction.DeleteDrawing,                  TranslationKey.DeleteDrawingAction             },
        {LegacyCombinedHotkeyAction.SaveChartImage,                 TranslationKey.SaveChartImageAction             },
        {LegacyCombinedHotkeyAction.ToggleFullScreenMode,           TranslationKey.ToggleFullScreenModeAction       },
        {LegacyCombinedHotkeyAction.ToggleSymbolSearch,             TranslationKey.ToggleSymbolSearchAction         },
        {LegacyCombinedHotkeyAction.WatchlistToggleSymbolSearch,    TranslationKey.WatchlistToggleSymbolSearchAction},
        {LegacyCombinedHotkeyAction.CloseAllPositions,              TranslationKey.CloseAllPositions                },
        {LegacyCombinedHotkeyAction.WatchlistSetCurrencyPairToLink, TranslationKey.WatchlistSetCurrencyPairToLink   },
        {LegacyCombinedHotkeyAction.ToggleMagnet,                   TranslationKey.ToggleMagnet                     },
        {LegacyCombinedHotkeyAction.DrawTrendLine,                  TranslationKey.DrawTrendLine                    },
        {LegacyCombinedHotkeyAction.DrawRay,                        TranslationKey.DrawRay                          },
        {LegacyCombinedHotkeyAction.DrawLevel,                      TranslationKey.DrawLevel                        },
        {LegacyCombinedHotkeyAction.DrawSignalLevel,                TranslationKey.DrawSignalLevel                  },
        {LegacyCombinedHotkeyAction.DrawTrendRay,                   TranslationKey.DrawTrendRay                     },
        {LegacyCombinedHotkeyAction.ClearChartPlottables,           TranslationKey.ClearChartPlottables             },
        {LegacyCombinedHotkeyAction.ClearOrderMarkers,              TranslationKey.ClearOrderMarkers                },
        {LegacyCombinedHotkeyAction.ClearPositionsHistory,          TranslationKey.ClearPositionsHistory            },
        {LegacyCombinedHotkeyAction.HideOrderMarkers,               TranslationKey.HideOrderMarkers                 },
        {LegacyCombinedHotkeyAction.HidePositionsHistory,           TranslationKey.HidePositionsHistory             },
        {LegacyCombinedHotkeyAction.ChangeHeatmapBaseValueMultiplier, TranslationKey.IncreaseHeatmapBaseValueMultiplierAction},
        { LegacyCombinedHotkeyAction.PlaceBreakEvenStopOrder, TranslationKey.PlaceBreakEvenStopOrder },
        { LegacyCombinedHotkeyAction.PlaceTrailingStopOrder, TranslationKey.PlaceTrailingStopOrder },
        { LegacyCombinedHotkeyAction.PlaceTrailingStopOrderAtCurrentPrice, TranslationKey.PlaceTrailingStopOrderAtCurrentPrice },
        { LegacyCombinedHotkeyAction.ChangeTrailingStopCallbackRate, TranslationKey.IncreaseTrailingStopCallbackRateAction },
        { LegacyCombinedHotkeyAction.SetOfAggregatedExchanges, TranslationKey.SetOfAggregatedExchanges },
        { LegacyCombinedHotkeyAction.ExpandOrderBooksByLayout, TranslationKey.ExpandOrderBooksByLayoutAction },
        { LegacyCombinedHotkeyAction.SetHorizontalRay, TranslationKey.SetHorizontalRayAction }
    };

    /// <summary>
    /// Returns the same instance as the field below, so changes made through it are shared. A theme
    /// value with no row here has no key, and indexing it throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<ApplicationThemeType, TranslationKey> ApplicationThemeNames => _localizedApplicationThemeTypeNames;
    /// <summary>
    /// Nine rows, one per listed theme. Each row maps a theme to a key named after the theme with
    /// an ApplicationTheme suffix, for example Navy to NavyApplicationTheme.
    /// </summary>
    private static readonly Dictionary<ApplicationThemeType, TranslationKey> _localizedApplicationThemeTypeNames = new()
    {
        { ApplicationThemeType.Dark, TranslationKey.DarkApplicationTheme },
        { ApplicationThemeType.Light, TranslationKey.LightApplicationTheme },
        { ApplicationThemeType.Navy, TranslationKey.NavyApplicationTheme },
        { ApplicationThemeType.Creamy, TranslationKey.CreamyApplicationTheme },
        { ApplicationThemeType.Grayscale, TranslationKey.GrayscaleApplicationTheme },
        { ApplicationThemeType.HighContrast, TranslationKey.HighContrastApplicationTheme },
        { ApplicationThemeType.NeonAbyss, TranslationKey.NeonAbyssApplicationTheme },
        { ApplicationThemeType.Fjord, TranslationKey.FjordApplicationTheme },
        { ApplicationThemeType.Limestone, TranslationKey.LimestoneApplicationTheme }
    };

    /// <summary>
    /// Returns the shared sound-name table itself. A SoundType with no row makes the indexer throw,
    /// while TryGetValue returns false.
    /// </summary>
    public static Dictionary<SoundType, TranslationKey> SoundNames => _localizedSoundTypeNames;
    /// <summary>
    /// Eleven rows. The first five are trading and notification events. The remaining six are open
    /// and close pairs for the Asian, European and American sessions. The blank lines only group
    /// those pairs, and the trailing comma after the last entry is allowed by the initializer
    /// syntax.
    /// </summary>
    private static readonly Dictionary<SoundType, TranslationKey> _localizedSoundTypeNames = new()
    {
        { SoundType.SignalLevel, TranslationKey.SignalLevelSound},
        { SoundType.OrderFilled, TranslationKey.OrderFilledSound },
        { SoundType.Notification, TranslationKey.NotificationSound },
        { SoundType.PositionOpened, TranslationKey.PositionOpenedSound },
        { SoundType.PositionClosed, TranslationKey.PositionClosedSound },

        { SoundType.AsianSessionOpen, TranslationKey.AsianSessionOpenSound },
        { SoundType.AsianSessionClose, TranslationKey.AsianSessionCloseSound },

        { SoundType.EuropeanSessionOpen, TranslationKey.EuropeanSessionOpenSound },
        { SoundType.EuropeanSessionClose, TranslationKey.EuropeanSessionCloseSound },

        { SoundType.AmericanSessionOpen, TranslationKey.AmericanSessionOpenSound },
        { SoundType.AmericanSessionClose, TranslationKey.AmericanSessionCloseSound },
    };

    /// <summary>
    /// Returns the shared trade-tick render table. Indexing either of its two values yields a key,
    /// and any other value throws.
    /// </summary>
    public static Dictionary<TradeTickRenderType, TranslationKey> TradeTickRenderNames => _tradeTickRenderTypeNames;
    /// <summary>
    /// Two rows, Ellipse and Rectangle, each mapped to a key with a TickRenderType suffix.
    /// </summary>
    private static readonly Dictionary<TradeTickRenderType, TranslationKey> _tradeTickRenderTypeNames = new()
    {
        { TradeTickRenderType.Ellipse, TranslationKey.EllipseTickRenderType },
        { TradeTickRenderType.Rectangle, TranslationKey.RectangleTickRenderType }
    };

    /// <summary>
    /// Returns the shared table for the three cluster render types. Reading it is only a dictionary
    /// lookup, with no fallback for an unlisted value.
    /// </summary>
    public static Dictionary<TickClusterRenderType, TranslationKey> TickClusterRenderNames => _tickClusterRenderTypeNames;
    /// <summary>
    /// The third row maps OpacityWithFill to OpacityWithFillClusterRenderType. That key name has no
    /// Tick in it, unlike the other two keys, so a search for that pattern will not find it.
    /// </summary>
    private static readonly Dictionary<TickClusterRenderType, TranslationKey> _tickClusterRenderTypeNames = new()
    {
        {TickClusterRenderType.Opacity, TranslationKey.OpacityTickClusterRenderType},
        {TickClusterRenderType.Fill, TranslationKey.FillTickClusterRenderType},
        {TickClusterRenderType.OpacityWithFill, TranslationKey.OpacityWithFillClusterRenderType}
    };

    /// <summary>
    /// Returns the shared order book ruler style table. Lookups of either listed style succeed, and
    /// anything else throws on the indexer.
    /// </summary>
    public static Dictionary<OrderBookRulerStyle, TranslationKey> OrderBookRulerStyleNames => _orderBookRulerStyleNames;
    /// <summary>
    /// Two rows: the ruler placed above the price, and the ruler placed above the ticks. Each maps
    /// to a key with the same name as the enum member.
    /// </summary>
    private static readonly Dictionary<OrderBookRulerStyle, TranslationKey> _orderBookRulerStyleNames = new()
    {
        { OrderBookRulerStyle.RulerAbovePrice, TranslationKey.RulerAbovePrice },
        { OrderBookRulerStyle.RulerAboveTicks, TranslationKey.RulerAboveTicks }
    };

    /// <summary>
    /// Returns the shared order book profit-and-loss style table itself. Callers that edit it
    /// change it for all readers.
    /// </summary>
    public static Dictionary<OrderBookPnlStyle, TranslationKey> OrderBookPnlStyleNames => _orderBookPnlStyleNames;
    /// <summary>
    /// Line and Panel map to keys prefixed with OrderBookPnlStyle, so each key name is the enum
    /// type name followed by the member name.
    /// </summary>
    private static readonly Dictionary<OrderBookPnlStyle, TranslationKey> _orderBookPnlStyleNames = new()
    {
        { OrderBookPnlStyle.Line, TranslationKey.OrderBookPnlStyleLine },
        { OrderBookPnlStyle.Panel, TranslationKey.OrderBookPnlStylePanel }
    };

    /// <summary>
    /// Returns the shared badge display mode table, keyed by SlTpPnlBadgeDisplayMode. Any value
    /// outside the two rows throws on the indexer.
    /// </summary>
    public static Dictionary<SlTpPnlBadgeDisplayMode, TranslationKey> SlTpPnlBadgeDisplayModeNames => _slTpPnlBadgeDisplayModeNames;
    /// <summary>
    /// Currency and Percent map to keys built from the enum type name plus the member name. For
    /// example, Percent maps to SlTpPnlBadgeDisplayModePercent.
    /// </summary>
    private static readonly Dictionary<SlTpPnlBadgeDisplayMode, TranslationKey> _slTpPnlBadgeDisplayModeNames = new()
    {
        { SlTpPnlBadgeDisplayMode.Currency, TranslationKey.SlTpPnlBadgeDisplayModeCurrency },
        { SlTpPnlBadgeDisplayMode.Percent, TranslationKey.SlTpPnlBadgeDisplayModePercent }
    };

    /// <summary>
    /// Returns the shared break-even stop style table. An unlisted style has no key.
    /// </summary>
    public static Dictionary<BreakEvenStopStyle, TranslationKey> BreakEvenStopStyleNames => _breakEvenStopStyleNames;
    /// <summary>
    /// Two rows. Keys here insert By between the enum type name and the member name, so
    /// BreakEvenPrice maps to BreakEvenStopStyleByBreakEvenPrice rather than
    /// BreakEvenStopStyleBreakEvenPrice.
    /// </summary>
    private static readonly Dictionary<BreakEvenStopStyle, TranslationKey> _breakEvenStopStyleNames = new()
    {
        { BreakEvenStopStyle.BreakEvenPrice, TranslationKey.BreakEvenStopStyleByBreakEvenPrice },
        { BreakEvenStopStyle.EntryWithOffset, TranslationKey.BreakEvenStopStyleByEntryWithOffset }
    };

    /// <summary>
    /// Returns the shared table that names where the order book profit-and-loss bar is drawn. It
    /// has the same lookup rules as the other properties.
    /// </summary>
    public static Dictionary<OrderBookPnlBarStyle, TranslationKey> OrderBookPnlBarStyleNames => _orderBookPnlBarStyleNames;
    /// <summary>
    /// BesidePrice and OverPrice map to keys named with the OrderBookPnlBarStyle prefix plus the
    /// member name.
    /// </summary>
    private static readonly Dictionary<OrderBookPnlBarStyle, TranslationKey> _orderBookPnlBarStyleNames = new()
    {
        { OrderBookPnlBarStyle.BesidePrice, TranslationKey.OrderBookPnlBarStyleBesidePrice },
        { OrderBookPnlBarStyle.OverPrice, TranslationKey.OrderBookPnlBarStyleOverPrice }
    };

    /// <summary>
    /// The property is named for sub-info positions, but its keys are OrderBookTradePanelPosition
    /// values, so it is the table to update when that enum gains a member. The returned dictionary
    /// is the shared field instance.
    /// </summary>
    public static Dictionary<OrderBookTradePanelPosition, TranslationKey> OrderBookSubInfoPositionNames => _orderBookSubInfoPositionNames;
    /// <summary>
    /// Top and Bottom map to the plain Top and Bottom keys, not to keys with an order book prefix.
    /// The text shown is therefore whatever those general keys hold.
    /// </summary>
    private static readonly Dictionary<OrderBookTradePanelPosition, TranslationKey> _orderBookSubInfoPositionNames = new()
    {
        { OrderBookTradePanelPosition.Top, TranslationKey.Top },
        { OrderBookTradePanelPosition.Bottom, TranslationKey.Bottom }
    };

    /// <summary>
    /// Returns the shared cluster highlight border table. The backing field below carries a
    /// differently ordered name, _highlightClusterBorderStyleTypeNames.
    /// </summary>
    public static Dictionary<ClusterHighlightBorderStyle, TranslationKey> ClusterHighlightBorderStyleNames => _highlightClusterBorderStyleTypeNames;
    /// <summary>
    /// Two rows: one highlights the latest tick, the other the largest volume. Each maps to a key
    /// with the same name as the enum member.
    /// </summary>
    private static readonly Dictionary<ClusterHighlightBorderStyle, TranslationKey> _highlightClusterBorderStyleTypeNames = new()
    {
        { ClusterHighlightBorderStyle.HighlightLatestTick, TranslationKey.HighlightLatestTick },
        { ClusterHighlightBorderStyle.HighlightLargestVolume, TranslationKey.HighlightLargestVolume }
    };

    /// <summary>
    /// Returns the shared mouse response table. Only OnRelease and OnPress resolve, and any other
    /// value throws on the indexer.
    /// </summary>
    public static Dictionary<MouseResponseType, TranslationKey> MouseResponseTypeNames => _mouseResponseTypeNames;
    /// <summary>
    /// The key names put Mouse in the middle: OnRelease maps to OnMouseRelease and OnPress maps to
    /// OnMousePress.
    /// </summary>
    private static readonly Dictionary<MouseResponseType, TranslationKey> _mouseResponseTypeNames = new()
    {
        { MouseResponseType.OnRelease, TranslationKey.OnMouseRelease },
        { MouseResponseType.OnPress, TranslationKey.OnMousePress }
    };

    /// <summary>
    /// Returns the shared position indicator side table. Both sides resolve to general direction
    /// keys.
    /// </summary>
    public static Dictionary<PositionIndicatorSide, TranslationKey> PositionIndicatorSideNames => _positionIndicatorSideNames;
    /// <summary>
    /// Right and Left map to the plain Right and Left keys, which _screenerTextPositionNames also
    /// uses. Editing the text behind either key changes both settings, and a reverse lookup from
    /// key to enum value cannot tell the two tables apart.
    /// </summary>
    private static readonly Dictionary<PositionIndicatorSide, TranslationKey> _positionIndicatorSideNames = new()
    {
        { PositionIndicatorSide.Right, TranslationKey.Right },
        { PositionIndicatorSide.Left, TranslationKey.Left }
    };

    /// <summary>
    /// Returns the shared board position table keyed by NatrBoardPosition. It has five rows, and an
    /// unlisted position throws on the indexer.
    /// </summary>
    public static Dictionary<NatrBoardPosition, TranslationKey> NatrBoardPositionNames => _natrBoardPositionNames;
    /// <summary>
    /// Five positions map to plain location keys with matching names, such as TopRight and
    /// CenterBottom. No enum prefix is added, so these keys are general place names rather than
    /// keys specific to this setting.
    /// </summary>
    private static readonly Dictionary<NatrBoardPosition, TranslationKey> _natrBoardPositionNames = new()
    {
        { NatrBoardPosition.TopRight, TranslationKey.TopRight },
        { NatrBoardPosition.BottomRight, TranslationKey.BottomRight },
        { NatrBoardPosition.CenterBottom, TranslationKey.CenterBottom },
        { NatrBoardPosition.LeftBottom, TranslationKey.LeftBottom },
        { NatrBoardPosition.LeftTop, TranslationKey.LeftTop }
    };

    /// <summary>
    /// Returns the shared screener text position table. It is keyed by ScreenerTextPosition, not by
    /// PositionIndicatorSide, even though both tables use the same keys.
    /// </summary>
    public static Dictionary<ScreenerTextPosition, TranslationKey> ScreenerTextPositionNames => _screenerTextPositionNames;
    /// <summary>
    /// Right and Left reuse the plain Right and Left keys, which are also the values in
    /// _positionIndicatorSideNames. A Dictionary allows repeated values, and only keys must be
    /// unique.
    /// </summary>
    private static readonly Dictionary<ScreenerTextPosition, TranslationKey> _screenerTextPositionNames = new()
    {
        { ScreenerTextPosition.Right, TranslationKey.Right },
        { ScreenerTextPosition.Left, TranslationKey.Left }
    };

    /// <summary>
    /// Returns the shared volume aggregation table. Sum and Proportional are its only resolvable
    /// values.
    /// </summary>
    public static Dictionary<VolumeAggregationMode, TranslationKey> VolumeAggregationModeNames => _volumeAggregationModeNames;
    /// <summary>
    /// Keys add an AggregationMode suffix to the member name. For example, Proportional maps to
    /// ProportionalAggregationMode.
    /// </summary>
    private static readonly Dictionary<VolumeAggregationMode, TranslationKey> _volumeAggregationModeNames = new()
    {
        { VolumeAggregationMode.Sum, TranslationKey.SumAggregationMode },
        { VolumeAggregationMode.Proportional, TranslationKey.ProportionalAggregationMode }
    };

    /// <summary>
    /// Returns the shared crosshair line style table. It has four rows, and any other style throws
    /// KeyNotFoundException on the indexer.
    /// </summary>
    public static Dictionary<CrosshairLineStyle, TranslationKey> CrosshairLineStyleNames => _crosshairLineStyleNames;
    /// <summary>
    /// Solid, Dashed, DashDots and Dots each map to a key named CrosshairLineStyle followed by the
    /// member name.
    /// </summary>
    private static readonly Dictionary<CrosshairLineStyle, TranslationKey> _crosshairLineStyleNames = new()
    {
        { CrosshairLineStyle.Solid, TranslationKey.CrosshairLineStyleSolid },
        { CrosshairLineStyle.Dashed, TranslationKey.CrosshairLineStyleDashed },
        { CrosshairLineStyle.DashDots, TranslationKey.CrosshairLineStyleDashDots },
        { CrosshairLineStyle.Dots, TranslationKey.CrosshairLineStyleDots }
    };

    /// <summary>
    /// Returns the shared chart zoom mode table. Both listed modes resolve, and nothing else does.
    /// </summary>
    public static Dictionary<ChartZoomMode, TranslationKey> ChartZoomModeNames => _chartZoomModeNames;
    /// <summary>
    /// BothAxes and XAxisOnly map to keys prefixed with ChartZoomMode.
    /// </summary>
    private static readonly Dictionary<ChartZoomMode, TranslationKey> _chartZoomModeNames = new()
    {
        { ChartZoomMode.BothAxes, TranslationKey.ChartZoomModeBothAxes },
        { ChartZoomMode.XAxisOnly, TranslationKey.ChartZoomModeXAxisOnly }
    };

    /// <summary>
    /// Returns the shared table that names the math used for generated presets. Three operations
    /// resolve.
    /// </summary>
    public static Dictionary<GeneratedPresetMathType, TranslationKey> GeneratedPresetMathNames => _generatedPresetMathNames;
    /// <summary>
    /// Median, Average and Max map to keys with an OperationType suffix rather than a
    /// GeneratedPresetMath prefix, so their names do not follow the enum type name.
    /// </summary>
    private static readonly Dictionary<GeneratedPresetMathType, TranslationKey> _generatedPresetMathNames = new()
    {
        { GeneratedPresetMathType.Median, TranslationKey.MedianOperationType },
        { GeneratedPresetMathType.Average, TranslationKey.AverageOperationType },
        { GeneratedPresetMathType.Max, TranslationKey.MaxOperationType }
    };

    /// <summary>
    /// Returns the shared session status mode table. Its three rows cover Disabled, NumbersOnly and
    /// Full.
    /// </summary>
    public static Dictionary<SessionStatusMode, TranslationKey> SessionStatusModeNames => _sessionStatusModeNames;
    /// <summary>
    /// Each mode maps to a key named SessionStatusMode plus the member name. The trailing comma
    /// after the last row is accepted by the initializer.
    /// </summary>
    private static readonly Dictionary<SessionStatusMode, TranslationKey> _sessionStatusModeNames = new()
    {
        { SessionStatusMode.Disabled, TranslationKey.SessionStatusModeDisabled },
        { SessionStatusMode.NumbersOnly, TranslationKey.SessionStatusModeNumbersOnly },
        { SessionStatusMode.Full, TranslationKey.SessionStatusModeFull },
    };

    /// <summary>
    /// Returns the shared hint table, keyed by the same LegacyCombinedHotkeyAction enum as
    /// HotkeyTranslations. A caller that shows both a label and a hint for one action needs that
    /// action present in both tables, or one of the two lookups throws.
    /// </summary>
    public static Dictionary<LegacyCombinedHotkeyAction, TranslationKey> HotkeyHintTranslations => _hotkeyHintTranslations;
    /// <summary>
    /// Covers the same actions as _hotkeyTranslations, in a different order, with direction folded
    /// into one key as in the label table: ChangeBaseValue maps to IncreaseBaseValueHint and
    /// BuySell to BuyHint. Some rows do not follow the Hint suffix pattern. ToggleSymbolSearch and
    /// WatchlistToggleSymbolSearch share ToggleSymbolSearchHint. ToggleMagnet maps to EnableMagnet.
    /// RemoveAllLimitsLocalWithoutStops and TrailingRuler take keys ending in ActionHint.
    /// </summary>
    private static readonly Dictionary<LegacyCombinedHotkeyAction, TranslationKey> _hotkeyHintTranslations = new()
    {
        {LegacyCombinedHotkeyAction.CenterOrderBook,                TranslationKey.CenterOrderBookHint            },
        {LegacyCombinedHotkeyAction.ChangeDynamicPrecision,         TranslationKey.IncreaseDynamicPrecisionHint   },
        {LegacyCombinedHotkeyAction.ChangeBaseValueModifier,        TranslationKey.IncreaseBaseValueModifierHint  },
        {LegacyCombinedHotkeyAction.ChangeBaseValue,                TranslationKey.IncreaseBaseValueHint          },
        {LegacyCombinedHotkeyAction.BuySell,                        TranslationKey.BuyHint                        },
        {LegacyCombinedHotkeyAction.BuyMarketOrder,                 TranslationKey.BuyMarketOrderHint             },
        {LegacyCombinedHotkeyAction.SellMarketOrder,                TranslationKey.SellMarketOrderHint            },
        {LegacyCombinedHotkeyAction.BuyMarketOrderAllExchanges,     TranslationKey.BuyMarketOrderAllExchangesHint          },
        {LegacyCombinedHotkeyAction.SellMarketOrderAllExchanges,    TranslationKey.SellMarketOrderAllExchangesHint         },
        {LegacyCombinedHotkeyAction.BuySellByPositionQuantity,      TranslationKey.BuyByPositionQuantityHint      },
        {LegacyCombinedHotkeyAction.CascadeOrders,                  TranslationKey.CascadeOrdersHint              },
        {LegacyCombinedHotkeyAction.SetStopLossTakeProfit,          TranslationKey.SetStopLossTakeProfitHint      },
        {LegacyCombinedHotkeyAction.RemoveHoveredLimit,             TranslationKey.RemoveHoveredLimitHint         },
        {LegacyCombinedHotkeyAction.RemoveAllLimitsLocal,           TranslationKey.RemoveAllLimitsLocalHint       },
        {LegacyCombinedHotkeyAction.RemoveAllLimitsLocalWithoutStops, TranslationKey.RemoveAllLimitsLocalWithoutStopsActionHint},
        {LegacyCombinedHotkeyAction.RemoveAllPositionsLocal,        TranslationKey.RemoveAllPositionsLocalHint    },
        {LegacyCombinedHotkeyAction.TrailingRuler,                  TranslationKey.TrailingRulerActionHint        },
        {LegacyCombinedHotkeyAction.PlaceLimitOrderBetterBid,       TranslationKey.PlaceLimitOrderInSpreadBuyHint },
        {LegacyCombinedHotkeyAction.PlaceLimitOrderBetterAsk,       TranslationKey.PlaceLimitOrderInSpreadSellHint},
        {LegacyCombinedHotkeyAction.ReversePosition,                TranslationKey.ReversePositionHint            },
        {LegacyCombinedHotkeyAction.PlaceStopMarketOrders,          TranslationKey.PlaceBuyStopMarketOrdersHint   },
        {LegacyCombinedHotkeyAction.PlaceStopLimitOrders,           TranslationKey.PlaceBuyStopLimitOrdersHint    },
        {LegacyCombinedHotkeyAction.SetLevels,                      TranslationKey.SetLevelHint                   },
        {LegacyCombinedHotkeyAction.RemoveAllLevels,                TranslationKey.RemoveAllLevelsHint            },
        {LegacyCombinedHotkeyAction.ToggleTradingUnit,              TranslationKey.ToggleTradingUnitHint          },
        {LegacyCombinedHotkeyAction.TradingQuantity1,               TranslationKey.TradingQuantity1Hint           },
        {LegacyCombinedHotkeyAction.TradingQuantity2,               TranslationKey.TradingQuantity2Hint           },
        {LegacyCombinedHotkeyAction.TradingQuantity3,               TranslationKey.TradingQuantity3Hint           },
        {LegacyCombinedHotkeyAction.TradingQuantity4,               TranslationKey.TradingQuantity4Hint           },
        {LegacyCombinedHotkeyAction.TradingQuantity5,               TranslationKey.TradingQuantity5Hint           },
        {LegacyCombinedHotkeyAction.ChangeClusterInterval,          TranslationKey.IncreaseClusterIntervalHint    },
        {LegacyCombinedHotkeyAction.OpenSendSignalPopup,            TranslationKey.OpenSendSignalPopupHint        },
        {LegacyCombinedHotkeyAction.CancelDrawing,                  TranslationKey.CancelDrawingHint              },
        {LegacyCombinedHotkeyAction.UndoDrawingAction,              TranslationKey.UndoDrawingHint                },
        {LegacyCombinedHotkeyAction.RedoDrawingAction,              TranslationKey.RedoDrawingHint                },
        {LegacyCombinedHotkeyAction.DeleteDrawing,                  TranslationKey.DeleteDrawingHint              },
        {LegacyCombinedHotkeyAction.SaveChartImage,                 TranslationKey.SaveChartImageHint             },
        {LegacyCombinedHotkeyAction.ToggleFullScreenMode,           TranslationKey.ToggleFullScreenModeHint       },
        {LegacyCombinedHotkeyAction.ToggleSymbolSearch,             TranslationKey.ToggleSymbolSearchHint         },
        {LegacyCombinedHotkeyAction.WatchlistToggleSymbolSearch,    TranslationKey.ToggleSymbolSearchHint         },
        {LegacyCombinedHotkeyAction.DensityStopMarket,              TranslationKey.DensityStopMarketBuyHint       },
        {LegacyCombinedHotkeyAction.DensitySignal,                  TranslationKey.DensityNotifyHint              },
        {LegacyCombinedHotkeyAction.WatchlistSetCurrencyPairToLink, TranslationKey.WatchlistSetCurrencyPairToLinkHint   },
        {LegacyCombinedHotkeyAction.CloseAllPositions,              TranslationKey.CloseAllPositionsHint              },
        {LegacyCombinedHotkeyAction.ToggleMagnet,                   TranslationKey.EnableMagnet                   },
        {LegacyCombinedHotkeyAction.DrawTrendLine,                  TranslationKey.DrawTrendLineHint              },
        {LegacyCombinedHotkeyAction.DrawRay,                        TranslationKey.DrawRayHint                    },
        {LegacyCombinedHotkeyAction.DrawLevel,                      TranslationKey.DrawLevelHint                  },
        {LegacyCombinedHotkeyAction.DrawTrendRay,                   TranslationKey.DrawTrendRayHint               },
        {LegacyCombinedHotkeyAction.DrawSignalLevel,                TranslationKey.DrawSignalLevelHint            },
        {LegacyCombinedHotkeyAction.ClearChartPlottables,           TranslationKey.ClearChartPlottablesHint       },
        {LegacyCombinedHotkeyAction.ClearOrderMarkers,              TranslationKey.ClearOrderMarkersHint          },
        {LegacyCombinedHotkeyAction.ClearPositionsHistory,          TranslationKey.ClearPositionsHistoryHint      },
        {LegacyCombinedHotkeyAction.HideOrderMarkers,               TranslationKey.HideOrderMarkersHint           },
        {LegacyCombinedHotkeyAction.HidePositionsHistory,           TranslationKey.HidePositionsHistoryHint       },
        {LegacyCombinedHotkeyAction.IncreaseTimeframe,              TranslationKey.IncreaseTimeframeHint          },
        {LegacyCombinedHotkeyAction.DecreaseTimeframe,              TranslationKey.DecreaseTimeframeHint          },
        {LegacyCombinedHotkeyAction.SetScreenerLevelsVisibility,    TranslationKey.SetScreenerLevelsVisibilityHint},
        {LegacyCombinedHotkeyAction.HideLocalIndicator,             TranslationKey.HideLocalIndicatorHint         },
        {LegacyCombinedHotkeyAction.HideLocalVolumes,               TranslationKey.HideLocalVolumesHint           },
        {LegacyCombinedHotkeyAction.ChangeHeatmapBaseValueMultiplier, TranslationKey.IncreaseHeatmapBaseValueMultiplierHint},
        { LegacyCombinedHotkeyAction.PlaceBreakEvenStopOrder, TranslationKey.PlaceBreakEvenStopOrderHint },
        { LegacyCombinedHotkeyAction.PlaceTrailingStopOrder, TranslationKey.PlaceTrailingStopOrderHint },
        { LegacyCombinedHotkeyAction.PlaceTrailingStopOrderAtCurrentPrice, TranslationKey.PlaceTrailingStopOrderAtCurrentPriceHint },
        { LegacyCombinedHotkeyAction.ChangeTrailingStopCallbackRate, TranslationKey.IncreaseTrailingStopCallbackRateHint },
        { LegacyCombinedHotkeyAction.SetOfAggregatedExchanges, TranslationKey.SetOfAggregatedExchangesHint },
        { LegacyCombinedHotkeyAction.ExpandOrderBooksByLayout, TranslationKey.ExpandOrderBooksByLayoutHint },
        { LegacyCombinedHotkeyAction.SetHorizontalRay, TranslationKey.SetHorizontalRayHint }
    };

    /// <summary>
    /// Returns the shared watchlist column header table. Eighteen columns resolve, and an unlisted
    /// column throws on the indexer.
    /// </summary>
    public static Dictionary<WatchlistColumn, TranslationKey> WatchlistColumnTranslations => _watchlistColumnTranslations;
    /// <summary>
    /// Several headers reuse keys that _watchlistFilterTagsTranslations also uses for filter tags.
    /// Examples are Natr to WatchlistNatrThreshold and ChangePercent1h to
    /// WatchlistMinChangePercent1h, so editing such a key's text changes both the header and the
    /// tag. Other columns take separate keys with a Short suffix: Vol24h, the four Trades columns,
    /// VolumeExpand and Funding. Price uses the plain Price key.
    /// </summary>
    private static readonly Dictionary<WatchlistColumn, TranslationKey> _watchlistColumnTranslations = new()
    {
        { WatchlistColumn.Symbol, TranslationKey.Symbol },
        { WatchlistColumn.Price, TranslationKey.Price },
        { WatchlistColumn.Vol24h, TranslationKey.WatchlistVolume24HChangeShort },
        { WatchlistColumn.ChangePercent1h, TranslationKey.WatchlistMinChangePercent1h },
        { WatchlistColumn.ChangePercent4h, TranslationKey.WatchlistMinChangePercent4h },
        { WatchlistColumn.ChangePercent24h, TranslationKey.WatchlistMinChangePercent24h },
        { WatchlistColumn.Natr, TranslationKey.WatchlistNatrThreshold },
        { WatchlistColumn.BtcCorr, TranslationKey.WatchlistBtcCorrThreshold },
        { WatchlistColumn.RelativeVolume, TranslationKey.WatchlistRelativeVolumeThreshold },
        { WatchlistColumn.Volatility, TranslationKey.WatchlistVolatilityThreshold },
        { WatchlistColumn.VolatilityExpand, TranslationKey.WatchlistVolatilityExpandThreshold },
        { WatchlistColumn.ImpulsePercent, TranslationKey.WatchlistImpulsePercentThreshold },
        { WatchlistColumn.Trades5m, TranslationKey.WatchlistTrades5mThresholdShort },
        { WatchlistColumn.Trades1h, TranslationKey.WatchlistTrades1hThresholdShort },
        { WatchlistColumn.Trades4h, TranslationKey.WatchlistTrades4hThresholdShort },
        { WatchlistColumn.Trades24h, TranslationKey.WatchlistTrades24hThresholdShort },
        { WatchlistColumn.VolumeExpand, TranslationKey.WatchlistVolumeExpandThresholdShort },
        { WatchlistColumn.Funding, TranslationKey.WatchlistFundingShort }
    };

    /// <summary>
    /// The arrow body is split across two lines but still returns the shared field instance on each
    /// read, with the same lookup rules as the other properties.
    /// </summary>
    public static Dictionary<WatchlistFilteringMode, TranslationKey> WatchlistFilteringModeTranslations =>
        _watchlistFilteringModeTranslations;
    /// <summary>
    /// Three rows: Disabled, Combined and Active, each mapped to a key named WatchlistFilteringMode
    /// plus the member name.
    /// </summary>
    private static readonly Dictionary<WatchlistFilteringMode, TranslationKey> _watchlistFilteringModeTranslations = new()
    {
        { WatchlistFilteringMode.Disabled, TranslationKey.WatchlistFilteringModeDisabled },
        { WatchlistFilteringMode.Combined, TranslationKey.WatchlistFilteringModeCombined },
        { WatchlistFilteringMode.Active, TranslationKey.WatchlistFilteringModeActive }
    };

    /// <summary>
    /// Returns the shared filter tag table. It holds seventeen tags, and Symbol is not a
    /// WatchlistFilterTag entry here, so tag lookups cover one fewer item than the column table.
    /// </summary>
    public static Dictionary<WatchlistFilterTag, TranslationKey> WatchlistFilterTagsTranslations =>
        _watchlistFilterTagsTranslations;
    /// <summary>
    /// Tags mostly map to Threshold keys. Price maps to WatchlistPriceThreshold, whereas the Price
    /// column uses the plain Price key. The Trades tags use the long Threshold keys, while the
    /// matching columns use Short variants. Natr, BtcCorr, RelativeVolume, Volatility and the
    /// change-percent tags share their keys with the column table.
    /// </summary>
    private static readonly Dictionary<WatchlistFilterTag, TranslationKey> _watchlistFilterTagsTranslations = new()
    {
        { WatchlistFilterTag.Price, TranslationKey.WatchlistPriceThreshold },
        { WatchlistFilterTag.Volume24h, TranslationKey.WatchlistVolume24Threshold },
        { WatchlistFilterTag.Natr, TranslationKey.WatchlistNatrThreshold },
        { WatchlistFilterTag.BtcCorr, TranslationKey.WatchlistBtcCorrThreshold },
        { WatchlistFilterTag.RelativeVolume, TranslationKey.WatchlistRelativeVolumeThreshold },
        { WatchlistFilterTag.ChangePercent1h, TranslationKey.WatchlistMinChangePercent1h },
        { WatchlistFilterTag.ChangePercent4h, TranslationKey.WatchlistMinChangePercent4h },
        { WatchlistFilterTag.ChangePercent24h, TranslationKey.WatchlistMinChangePercent24h },
        { WatchlistFilterTag.Volatility, TranslationKey.WatchlistVolatilityThreshold },
        { WatchlistFilterTag.VolatilityExpand, TranslationKey.WatchlistVolatilityExpandThreshold },
        { WatchlistFilterTag.ImpulsePercent, TranslationKey.WatchlistImpulsePercentThreshold },
        { WatchlistFilterTag.Trades5m, TranslationKey.WatchlistTrades5mThreshold },
        { WatchlistFilterTag.Trades1h, TranslationKey.WatchlistTrades1hThreshold },
        { WatchlistFilterTag.Trades4h, TranslationKey.WatchlistTrades4hThreshold },
        { WatchlistFilterTag.Trades24h, TranslationKey.WatchlistTrades24hThreshold },
        { WatchlistFilterTag.VolumeExpand, TranslationKey.WatchlistVolumeExpandThreshold },
        { WatchlistFilterTag.Funding, TranslationKey.WatchlistFundingThreshold }
    };

    /// <summary>
    /// Returns the shared window display mode table. Windowed and Fullscreen are its only
    /// resolvable values.
    /// </summary>
    public static Dictionary<WindowDisplayMode, TranslationKey> WindowDisplayModeNames => _windowDisplayModeNames;
    /// <summary>
    /// Each mode maps to a key named WindowDisplayMode plus the member name, for example Fullscreen
    /// to WindowDisplayModeFullscreen.
    /// </summary>
    private static readonly Dictionary<WindowDisplayMode, TranslationKey> _windowDisplayModeNames = new()
    {
        { WindowDisplayMode.Windowed, TranslationKey.WindowDisplayModeWindowed },
        { WindowDisplayMode.Fullscreen, TranslationKey.WindowDisplayModeFullscreen }
    };

    /// <summary>
    /// Returns the shared chart position table. Only Bottom and Top resolve through the indexer.
    /// </summary>
    public static Dictionary<ChartPosition, TranslationKey> ChartPositionNames => _chartPositionNames;
    /// <summary>
    /// Bottom and Top map to keys with a ChartPosition prefix rather than to the plain Top and
    /// Bottom keys used by _orderBookSubInfoPositionNames, so the two settings can carry different
    /// text.
    /// </summary>
    private static readonly Dictionary<ChartPosition, TranslationKey> _chartPositionNames = new()
    {
        { ChartPosition.Bottom, TranslationKey.ChartPositionBottom },
        { ChartPosition.Top, TranslationKey.ChartPositionTop }
    };
}
