/*
 * Turns MEXC spot kline and futures ticker messages into currency pair updates: each symbol is
 * resolved for its market type, the pair is updated, then MarketPriceUpdated reports its
 * MarketPrice. Unknown symbols are ignored.
 */
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using System;
using System.Collections.Concurrent;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

public partial class PriceUpdater : IDisposable
{
    private void OnMexcSpotKlineUpdate(DataEvent<Mexc.Net.Objects.Models.Spot.MexcStreamKline> message)
    {
        Mexc.Net.Objects.Models.Spot.MexcStreamKline kline = message.Data;
        // A null stream symbol is looked up as an empty string instead of null.
        var pair = exchangeInfoService.GetCurrencyPair(message.Symbol ?? string.Empty, CommonExchangeType.Mexc, MarketType.Spot);
        if (pair == null)
            return;

        // The close price is passed twice: as the price and again after the open price.
        UpdateCurrencyPair(pair, kline.ClosePrice, kline.Volume, kline.OpenPrice, kline.ClosePrice);
        
        MarketPriceUpdated?.Invoke(pair, pair.MarketPrice);
    }

    private void OnMexcFuturesTickerUpdate(DataEvent<Mexc.Net.Objects.Models.Futures.MexcFuturesTickerUpdate[]> message)
    {
        foreach (var ticker in message.Data)
        {
            var pair = exchangeInfoService.GetCurrencyPair(ticker.Symbol, CommonExchangeType.Mexc, MarketType.Futures);
            if (pair == null)
                continue;

            UpdateCurrencyPair(pair, ticker.MarkPrice, ticker.Volume24h, ticker.ChangePercentage);

            MarketPriceUpdated?.Invoke(pair, pair.MarketPrice);
        }
    }
}
