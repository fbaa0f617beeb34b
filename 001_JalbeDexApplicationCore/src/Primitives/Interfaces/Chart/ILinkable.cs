/*
 * Two-way linking contract. On top of IOneWayLinkable it adds the selected currency pair, the
 * market type, an optional locked exchange and requested pair, syncing and clearing of a linked
 * model, and an event for an invalid linked pair.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using System;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Chart
{
    public interface ILinkable : IOneWayLinkable
    {
        event EventHandler<EventArgs> InvalidLinkedPairEvent;

        void SyncLinkedModel(LinkedModel linkedModel);

        void ClearLinkedModel(LinkedModel linkedModel);

        CurrencyPair SelectedCurrencyPair { get; set; }

        void TrySwapMarketType();

        CommonExchangeType? LockedExchange { get; set; }

        CurrencyPairKey? RequestedCurrencyPair { get; }
        MarketType MarketType { get; }
    }
}
