/*
 * Expands each legacy combined hotkey action into one or more pairs of a single hotkey action and
 * a mouse key, where MouseKeyType.None marks a keyboard-only binding. The tables are split by
 * context: global, common order book, order book, ticks cluster, common chart, chart, trade ticks,
 * screener map and watchlist, each returned by its own parameterless method. Each method builds a
 * new dictionary, and new arrays through Combine, on every call, so callers share no state and may
 * modify what they receive. The public methods don't call each other and can be called in any
 * order.
 */
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

namespace JalbeDex.ApplicationCore.Utilities.Mappings
{
    /// <summary>
    /// Provides mapping between legacy combined hotkey actions and new single hotkey + mouse combinations
    /// </summary>
    public static class LegacyCombinedHotkeyActionMapper
    {
        /// <summary>
        /// Returns the params array unchanged, which lets each table entry list its tuples inline.
        /// Because the arguments are passed one by one, the compiler creates a new array for every
        /// call, so no two entries and no two calls share an array. Element order is kept as
        /// written, so index 0 holds the first pair: for ChangePrecision in the order book table,
        /// (IncreasePrecision, ScrollUp) comes before (DecreasePrecision, ScrollDown).
        /// </summary>
        private static (HotkeyAction action, MouseKeyType mouseKey)[] Combine(params (HotkeyAction action, MouseKeyType mouseKey)[] actions)
        {
            // A call with no arguments would return an empty array. No entry here does that, so
            // every value in every table has at least one pair.
            return actions;
        }
        /// <summary>
        /// Application-wide bindings, all keyboard-only (MouseKeyType.None). Each entry's array
        /// includes the new action with the same name as its legacy key.
        /// </summary>
        public static Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]> GetGlobalCombinedHotkeyModels()
        {
            // The collection initializer uses indexer assignment, so a key written twice would
            // silently keep the later value instead of throwing as Add would. In every table here
            // each key appears only once.
            return new Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]>
            {
                // Single-element arrays are the common case. CenterOrderBook, a few entries down,
                // is the only entry in this table that expands to two keyboard actions,
                // CenterOrderBook and ForceCenteringOrderBooks, both with MouseKeyType.None. One
                // legacy binding therefore yields two new bindings.
                [LegacyCombinedHotkeyAction.CloseAllPositions] = Combine((HotkeyAction.CloseAllPositions, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.WatchlistSetCurrencyPairToLink] = Combine((HotkeyAction.WatchlistSetCurrencyPairToLink, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.SpreadsheetNavigationUp] = Combine((HotkeyAction.SpreadsheetNavigationUp, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.SpreadsheetNavigationDown] = Combine((HotkeyAction.SpreadsheetNavigationDown, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.CenterOrderBook] = Combine((HotkeyAction.CenterOrderBook, MouseKeyType.None), (HotkeyAction.ForceCenteringOrderBooks, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.ExpandOrderBooksByLayout] = Combine((HotkeyAction.ExpandOrderBooksByLayout, MouseKeyType.None)),
            };
        }
        /// <summary>
        /// Keyboard-only order book bindings, kept apart from the mouse-driven ones in
        /// GetOrderBookCombinedHotkeyModels. Two entries are renamed on the way:
        /// PlaceLimitOrderBetterBid becomes PlaceLimitOrderInSpreadBuy, and
        /// PlaceLimitOrderBetterAsk becomes PlaceLimitOrderInSpreadSell. ToggleFullScreenMode,
        /// ToggleSymbolSearch and SetOfAggregatedExchanges appear with identical values in
        /// GetCommonChartCombinedHotkeyModels, so editing one copy leaves the other unchanged.
        /// </summary>
        public static Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]> GetCommonOrderBookCombinedHotkeyModels()
        {
            // 22 entries, each a single pair with MouseKeyType.None.
            return new Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]>
            {
                // TradingQuantity1 through TradingQuantity5 further down map number for number,
                // for example TradingQuantity3 to TradingQuantity3, so the five slots keep their
                // numbering.
                [LegacyCombinedHotkeyAction.TrailingRuler] = Combine((HotkeyAction.TrailingRuler, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.RemoveAllPositionsLocal] = Combine((HotkeyAction.RemoveAllPositionsLocal, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.RemoveAllLimitsLocal] = Combine((HotkeyAction.RemoveAllLimitsLocal, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.RemoveAllLimitsLocalWithoutStops] = Combine((HotkeyAction.RemoveAllLimitsLocalWithoutStops, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.PlaceLimitOrderBetterBid] = Combine((HotkeyAction.PlaceLimitOrderInSpreadBuy, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.PlaceLimitOrderBetterAsk] = Combine((HotkeyAction.PlaceLimitOrderInSpreadSell, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.PlaceBreakEvenStopOrder] = Combine((HotkeyAction.PlaceBreakEvenStopOrder, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.BuyMarketOrder] = Combine((HotkeyAction.BuyMarketOrder, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.SellMarketOrder] = Combine((HotkeyAction.SellMarketOrder, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.BuyMarketOrderAllExchanges] = Combine((HotkeyAction.BuyMarketOrderAllExchanges, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.SellMarketOrderAllExchanges] = Combine((HotkeyAction.SellMarketOrderAllExchanges, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.ReversePosition] = Combine((HotkeyAction.ReversePosition, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.RemoveAllLevels] = Combine((HotkeyAction.RemoveAllLevels, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.TradingQuantity1] = Combine((HotkeyAction.TradingQuantity1, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.TradingQuantity2] = Combine((HotkeyAction.TradingQuantity2, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.TradingQuantity3] = Combine((HotkeyAction.TradingQuantity3, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.TradingQuantity4] = Combine((HotkeyAction.TradingQuantity4, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.TradingQuantity5] = Combine((HotkeyAction.TradingQuantity5, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.ToggleTradingUnit] = Combine((HotkeyAction.ToggleTradingUnit, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.ToggleFullScreenMode] = Combine((HotkeyAction.ToggleFullScreenMode, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.ToggleSymbolSearch] = Combine((HotkeyAction.ToggleSymbolSearch, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.SetOfAggregatedExchanges] = Combine((HotkeyAction.SetOfAggregatedExchanges, MouseKeyType.None))
            };
        }

        /// <summary>
        /// Mouse-driven order book bindings. Paired entries follow one convention: an increase goes
        /// on ScrollUp and a decrease on ScrollDown, and a buy-side action goes on LeftClick and a
        /// sell-side action on RightClick. Every single-action entry uses LeftClick except
        /// RemoveHoveredLimit, which uses MiddleClick.
        /// </summary>
        public static Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]> GetOrderBookCombinedHotkeyModels()
        {
            // 18 entries. DensitySignal is the only one whose two pairs carry the same
            // HotkeyAction, once with LeftClick and once with RightClick. Its array therefore
            // holds two elements with equal action values, and anything that groups results by
            // HotkeyAction alone gets two bindings for it.
            return new Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]>
            {
                // Here IncreasePrecision is bound to ScrollUp. GetScreenerMapCombinedHotkeyModels
                // maps the same legacy key with the directions swapped, so the result for
                // ChangePrecision depends on which table is consulted.
                [LegacyCombinedHotkeyAction.ChangePrecision] = Combine((HotkeyAction.IncreasePrecision, MouseKeyType.ScrollUp), (HotkeyAction.DecreasePrecision, MouseKeyType.ScrollDown)),
                [LegacyCombinedHotkeyAction.ChangeDynamicPrecision] = Combine((HotkeyAction.IncreaseDynamicPrecision, MouseKeyType.ScrollUp), (HotkeyAction.DecreaseDynamicPrecision, MouseKeyType.ScrollDown)),
                [LegacyCombinedHotkeyAction.ChangeBaseValueModifier] = Combine((HotkeyAction.IncreaseBaseValueModifier, MouseKeyType.ScrollUp), (HotkeyAction.DecreaseBaseValueModifier, MouseKeyType.ScrollDown)),
                [LegacyCombinedHotkeyAction.ChangeBaseValue] = Combine((HotkeyAction.IncreaseBaseValue, MouseKeyType.ScrollUp), (HotkeyAction.DecreaseBaseValue, MouseKeyType.ScrollDown)),
                [LegacyCombinedHotkeyAction.BuySell] = Combine((HotkeyAction.Buy, MouseKeyType.LeftClick), (HotkeyAction.Sell, MouseKeyType.RightClick)),
                [LegacyCombinedHotkeyAction.BuySellByPositionQuantity] = Combine((HotkeyAction.BuyByPositionQuantity, MouseKeyType.LeftClick), (HotkeyAction.SellByPositionQuantity, MouseKeyType.RightClick)),
                [LegacyCombinedHotkeyAction.CascadeOrders] = Combine((HotkeyAction.CascadeOrders, MouseKeyType.LeftClick)),
                [LegacyCombinedHotkeyAction.SetStopLossTakeProfit] = Combine((HotkeyAction.SetStopLossTakeProfit, MouseKeyType.LeftClick)),
                [LegacyCombinedHotkeyAction.RemoveHoveredLimit] = Combine((HotkeyAction.RemoveHoveredLimit, MouseKeyType.MiddleClick)),
                [LegacyCombinedHotkeyAction.PlaceStopMarketOrders] = Combine((HotkeyAction.PlaceBuyStopMarketOrder, MouseKeyType.LeftClick), (HotkeyAction.PlaceSellStopMarketOrder, MouseKeyType.RightClick)),
                [LegacyCombinedHotkeyAction.PlaceStopLimitOrders] = Combine((HotkeyAction.PlaceBuyStopLimitOrder, MouseKeyType.LeftClick), (HotkeyAction.PlaceSellStopLimitOrder, MouseKeyType.RightClick)),
                [LegacyCombinedHotkeyAction.PlaceTrailingStopOrder] = Combine((HotkeyAction.PlaceTrailingStopOrder, MouseKeyType.LeftClick)),
                [LegacyCombinedHotkeyAction.PlaceTrailingStopOrderAtCurrentPrice] = Combine((HotkeyAction.PlaceTrailingStopOrderAtCurrentPrice, MouseKeyType.LeftClick)),
                [LegacyCombinedHotkeyAction.ChangeTrailingStopCallbackRate] = Combine((HotkeyAction.IncreaseTrailingStopCallbackRate, MouseKeyType.ScrollUp), (HotkeyAction.DecreaseTrailingStopCallbackRate, MouseKeyType.ScrollDown)),
                [LegacyCombinedHotkeyAction.SetLevels] = Combine((HotkeyAction.SetLevel, MouseKeyType.LeftClick), (HotkeyAction.SetSignalLevel, MouseKeyType.RightClick)),
                [LegacyCombinedHotkeyAction.SetHorizontalRay] = Combine((HotkeyAction.SetHorizontalRay, MouseKeyType.LeftClick)),
                [LegacyCombinedHotkeyAction.DensityStopMarket] = Combine((HotkeyAction.DensityStopMarketBuy, MouseKeyType.LeftClick), (HotkeyAction.DensityStopMarketSell, MouseKeyType.RightClick)),
                [LegacyCombinedHotkeyAction.DensitySignal] = Combine((HotkeyAction.DensitySignal, MouseKeyType.LeftClick), (HotkeyAction.DensitySignal, MouseKeyType.RightClick)),
            };
        }

        /// <summary>
        /// A single entry: ChangeClusterInterval becomes an increase on ScrollUp and a decrease on
        /// ScrollDown, the same direction convention as the order book table.
        /// </summary>
        public static Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]> GetTicksClusterCombinedHotkeyModels()
        {
            return new Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]>
            {
                [LegacyCombinedHotkeyAction.ChangeClusterInterval] = Combine((HotkeyAction.IncreaseClusterInterval, MouseKeyType.ScrollUp), (HotkeyAction.DecreaseClusterInterval, MouseKeyType.ScrollDown))
            };
        }
        
        /// <summary>
        /// Keyboard-only chart bindings. The three entries match the last three of the common order
        /// book table value for value.
        /// </summary>
        public static Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]> GetCommonChartCombinedHotkeyModels()
        {
            return new Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]>
            {
                [LegacyCombinedHotkeyAction.ToggleFullScreenMode] = Combine((HotkeyAction.ToggleFullScreenMode, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.ToggleSymbolSearch] = Combine((HotkeyAction.ToggleSymbolSearch, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.SetOfAggregatedExchanges] = Combine((HotkeyAction.SetOfAggregatedExchanges, MouseKeyType.None))
            };
        }

        /// <summary>
        /// Chart bindings, mostly keyboard-only. DrawRay, DrawLevel and DrawSignalLevel use
        /// LeftClick, while DrawTrendLine and DrawTrendRay stay on MouseKeyType.None.
        /// ChangeHeatmapBaseValueMultiplier reverses the order book direction, with the increase on
        /// ScrollDown and the decrease on ScrollUp.
        /// </summary>
        public static Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]> GetChartCombinedHotkeyModels()
        {
            // 21 entries. Each is a single pair except ChangeHeatmapBaseValueMultiplier, which has
            // two.
            return new Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]>
            {
                [LegacyCombinedHotkeyAction.DecreaseTimeframe] = Combine((HotkeyAction.DecreaseTimeframe, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.IncreaseTimeframe] = Combine((HotkeyAction.IncreaseTimeframe, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.CancelDrawing] = Combine((HotkeyAction.CancelDrawing, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.UndoDrawingAction] = Combine((HotkeyAction.UndoDrawingAction, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.RedoDrawingAction] = Combine((HotkeyAction.RedoDrawingAction, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.DeleteDrawing] = Combine((HotkeyAction.DeleteDrawing, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.ClearChartPlottables] = Combine((HotkeyAction.ClearChartPlottables, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.HideOrderMarkers] = Combine((HotkeyAction.HideOrderMarkers, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.HidePositionsHistory] = Combine((HotkeyAction.HidePositionsHistory, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.ClearOrderMarkers] = Combine((HotkeyAction.ClearOrderMarkers, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.ClearPositionsHistory] = Combine((HotkeyAction.ClearPositionsHistory, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.SetScreenerLevelsVisibility] = Combine((HotkeyAction.SetScreenerLevelsVisibility, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.HideLocalIndicator] = Combine((HotkeyAction.HideLocalIndicator, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.HideLocalVolumes] = Combine((HotkeyAction.HideLocalVolumes, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.ToggleMagnet] = Combine((HotkeyAction.ToggleMagnet, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.DrawTrendLine] = Combine((HotkeyAction.DrawTrendLine, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.DrawRay] = Combine((HotkeyAction.DrawRay, MouseKeyType.LeftClick)),
                [LegacyCombinedHotkeyAction.DrawLevel] = Combine((HotkeyAction.DrawLevel, MouseKeyType.LeftClick)),
                [LegacyCombinedHotkeyAction.DrawSignalLevel] = Combine((HotkeyAction.DrawSignalLevel, MouseKeyType.LeftClick)),
                [LegacyCombinedHotkeyAction.DrawTrendRay] = Combine((HotkeyAction.DrawTrendRay, MouseKeyType.None)),
                [LegacyCombinedHotkeyAction.ChangeHeatmapBaseValueMultiplier] = Combine((HotkeyAction.IncreaseHeatmapBaseValueMultiplier, MouseKeyType.ScrollDown), (HotkeyAction.DecreaseHeatmapBaseValueMultiplier, MouseKeyType.ScrollUp)),
            };
        }

        /// <summary>
        /// Returns a dictionary with no entries, so every legacy action is absent from it.
        /// TryGetValue returns false, and the indexer throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]> GetTradeTicksCombinedHotkeyModels()
        {
            return new Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]>
            {
            };
        }

        /// <summary>
        /// Screener map bindings. A lookup of ChangePrecision here yields [(IncreasePrecision,
        /// ScrollDown), (DecreasePrecision, ScrollUp)], the reverse of the scroll directions for
        /// the same key in GetOrderBookCombinedHotkeyModels.
        /// </summary>
        public static Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]> GetScreenerMapCombinedHotkeyModels()
        {
            return new Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]>
            {
                [LegacyCombinedHotkeyAction.ChangePrecision] = Combine((HotkeyAction.IncreasePrecision, MouseKeyType.ScrollDown), (HotkeyAction.DecreasePrecision, MouseKeyType.ScrollUp)),
            };
        }

        /// <summary>
        /// Watchlist bindings: ShowContextMenu on RightClick and
        /// WatchlistSetCurrencyPairToLinkWithMouse on LeftClick.
        /// </summary>
        public static Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]> GetWatchlistCombinedHotkeyModels()
        {
            return new Dictionary<LegacyCombinedHotkeyAction, (HotkeyAction action, MouseKeyType mouseKey)[]>
            {
                // WatchlistToggleSymbolSearch, two entries down, collapses into the generic
                // ToggleSymbolSearch with no mouse key. This is the same target the common order
                // book and common chart tables use for their own ToggleSymbolSearch key.
                [LegacyCombinedHotkeyAction.ShowContextMenu] = Combine((HotkeyAction.ShowContextMenu, MouseKeyType.RightClick)),
                [LegacyCombinedHotkeyAction.WatchlistSetCurrencyPairToLinkWithMouse] = Combine((HotkeyAction.WatchlistSetCurrencyPairToLinkWithMouse, MouseKeyType.LeftClick)),
                [LegacyCombinedHotkeyAction.WatchlistToggleSymbolSearch] = Combine((HotkeyAction.ToggleSymbolSearch, MouseKeyType.None)),
            };
        }
    }
}
