/*
 * Enumerates 74 hotkey actions in one flat list, covering order placement, position handling,
 * drawing, chart display, watchlist and order book navigation. None is 0 and the default. The
 * other values follow declaration order up to SellMarketOrderAllExchanges = 73, so inserting a
 * member shifts the value of every member after it.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration
{
    public enum LegacyCombinedHotkeyAction
    {
        None,
        ChangePrecision,
        BuySell,
        SetStopLossTakeProfit,
        RemoveHoveredLimit,        
        RemoveAllLimitsLocal,       
        RemoveAllPositionsLocal,
        PlaceLimitOrderBetterBid,
        PlaceLimitOrderBetterAsk,        
        ReversePosition,        
        PlaceStopMarketOrders,
        PlaceStopLimitOrders,
        SetLevels,                  
        RemoveAllLevels,
        /// <summary>
        /// TradingQuantity1 through TradingQuantity5 are 14 through 18, so TradingQuantityN equals
        /// N + 13 and the five slots hold consecutive values.
        /// </summary>
        TradingQuantity1,
        TradingQuantity2,
        TradingQuantity3,
        TradingQuantity4,
        TradingQuantity5,
        ToggleTradingUnit,
        ChangeClusterInterval,
        OpenSendSignalPopup,
        SaveChartImage,
        CancelDrawing,
        UndoDrawingAction,
        RedoDrawingAction,
        DeleteDrawing,
        ToggleFullScreenMode,
        DensityStopMarket,
        DensitySignal,
        CloseAllPositions,
        ChangeBaseValueModifier,
        ToggleMagnet,
        BuySellByPositionQuantity,
        ToggleSymbolSearch,
        DrawTrendLine,
        DrawLevel,
        DrawRay,
        ClearChartPlottables,
        ClearOrderMarkers,
        ChangeDynamicPrecision,
        DecreaseTimeframe,
        IncreaseTimeframe,
        SetScreenerLevelsVisibility,
        HideLocalIndicator,
        ChangeBaseValue,
        CascadeOrders,
        ClearPositionsHistory,
        HideOrderMarkers,
        HidePositionsHistory,
        ChangeHeatmapBaseValueMultiplier,
        DrawTrendRay,
        DrawSignalLevel,
        TrailingRuler,
        BuyMarketOrder,
        SellMarketOrder,
        ShowContextMenu,
        PlaceBreakEvenStopOrder,
        HideLocalVolumes,
        RemoveAllLimitsLocalWithoutStops,
        CenterOrderBook,
        SpreadsheetNavigationUp,
        SpreadsheetNavigationDown,
        WatchlistSetCurrencyPairToLink,
        WatchlistSetCurrencyPairToLinkWithMouse,
        SetOfAggregatedExchanges,
        ExpandOrderBooksByLayout,
        PlaceTrailingStopOrder,
        PlaceTrailingStopOrderAtCurrentPrice,
        ChangeTrailingStopCallbackRate,
        SetHorizontalRay,
        WatchlistToggleSymbolSearch,
        /// <summary>
        /// The all-exchanges variants are separate members, 72 and 73, and not flags combined with
        /// BuyMarketOrder (54) or SellMarketOrder (55).
        /// </summary>
        BuyMarketOrderAllExchanges,
        SellMarketOrderAllExchanges
    }
}
