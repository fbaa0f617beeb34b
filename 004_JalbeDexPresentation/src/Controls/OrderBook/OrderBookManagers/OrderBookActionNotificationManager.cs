using System;
using System.Collections.Generic;
using System.Linq;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookManagers
{
    /// <summary>
    /// Follows the hotkeys held over an order book and keeps the previews of the limit orders they
    /// would place: one label per side at the highlighted row, in the quantity the adapter would
    /// send.
    /// </summary>
    public class OrderBookActionNotificationManager
    {
        private readonly OrderBookAdapter _adapter;
        private HotkeyNotificationState _state = HotkeyNotificationState.Empty;
        private List<DisplayedOrder>? _previewOrders;

        public event Action? PreviewOrdersChanged;

        public OrderBookActionNotificationManager(OrderBookAdapter adapter)
        {
            _adapter = adapter;
        }

        /// <summary>
        /// True while a held hotkey is bound to an action that places a limit order.
        /// </summary>
        public bool HasPreviewOrders => GetPreviewSides().Count > 0;

        public List<DisplayedOrder>? GetPreviewOrders() => _previewOrders;

        public void SetHotkeyState(HotkeyNotificationState state)
        {
            var hadPreviews = _previewOrders is not null;
            _state = state;
            TryFillPreviewOrders();

            if (hadPreviews || _previewOrders is not null)
                PreviewOrdersChanged?.Invoke();
        }

        /// <summary>
        /// Rebuilds the previews for the highlighted row; clears them when no limit hotkey is held,
        /// trading is off, no row is highlighted or no quantity can be had.
        /// </summary>
        public void TryFillPreviewOrders()
        {
            _previewOrders = null;

            var sides = GetPreviewSides();
            var currencyPair = _adapter.CurrentCurrencyPair;
            if (sides.Count == 0 || !_adapter.IsTradeEnabled || _adapter.HighlightedYCoordinate is not { } priceCoordinate
                || !_adapter.TryGetTrueContractQuantity(out decimal quantity))
                return;

            _previewOrders = sides.Select(side => new DisplayedOrder
            {
                MarketType = currencyPair.MarketType,
                ExchangeType = currencyPair.ExchangeType,
                Type = CommonOrderType.Limit,
                Side = side,
                PriceCoordinate = priceCoordinate,
                Quantity = quantity
            }).ToList();
        }

        private List<TradingOperationType> GetPreviewSides()
        {
            var sides = new List<TradingOperationType>();
            foreach (var action in _state.Entries.Select(e => e.Action))
            {
                var side = action switch
                {
                    HotkeyAction.Buy or HotkeyAction.PlaceDeferredBuyOrder => TradingOperationType.Buy,
                    HotkeyAction.Sell or HotkeyAction.PlaceDeferredSellOrder => TradingOperationType.Sell,
                    _ => (TradingOperationType?)null
                };

                if (side is { } s && !sides.Contains(s))
                    sides.Add(s);
            }

            return sides;
        }
    }
}
