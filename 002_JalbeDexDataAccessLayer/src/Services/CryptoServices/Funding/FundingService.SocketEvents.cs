/*
 * Socket callbacks that merge streamed prices into the funding cache and copy them onto the shared
 * CurrencyPair objects. Each handler maps the payload to a futures pair and drops it if the pair
 * is unknown or unreferenced. It then builds a new FundingData from payload fields plus cached
 * fields, writes it through Update (which may queue a watchlist notification), and sets
 * FuturesMarkPrice and FuturesIndexPrice. Only the Binance handler takes the funding rate and next
 * funding time from the stream. The others keep the cached rate and schedule, defaulting to 0 and
 * to the next 00/08/16 UTC slot.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;

using System.Linq;
using Binance.Net.Objects.Models.Futures.Socket;
using Bitget.Net.Objects.Models.V2;
using Bybit.Net.Objects.Models.V5;
using CryptoExchange.Net.Objects.Sockets;
using GateIo.Net.Objects.Models;
using Kucoin.Net.Objects.Models.Futures.Socket;
using Mexc.Net.Objects.Models.Futures;
using OKX.Net.Objects.Public;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;

public sealed partial class FundingService
{
    #region 소켓 이벤트

    /// <summary>바이낸스 USDT-M 전체 마크가격 배치 처리.</summary>
    private void HandleBinanceMarkPriceUpdate(DataEvent<BinanceFuturesUsdtStreamMarkPrice[]> data)
    {
        // One event carries mark prices for every USDT-M symbol; entries without a reference are
        // skipped.
        foreach (var item in data.Data)
        {
            var currency = _exchangeInfoService.GetCurrencyPair(item.Symbol, CommonExchangeType.Binance, MarketType.Futures);
            if (currency == null) continue;
            if (!IsSubscribed(currency)) continue;
            // A missing rate becomes 0, not the cached rate, because every field of the entry is
            // replaced from the stream.
            var rate = item.FundingRate.GetValueOrDefault();
            var next = NormalizeUtc(item.NextFundingTime);
            var mark = item.MarkPrice;
            var index = item.IndexPrice;
            Update(currency, new FundingData(rate, next, mark, index));
            currency.FuturesMarkPrice = mark;
            currency.FuturesIndexPrice = index;
        }
    }

    private void HandleMexcTickerUpdate(DataEvent<MexcFuturesTickerUpdate[]> data)
    {
        foreach (var item in data.Data)
        {
            var currency = _exchangeInfoService.GetCurrencyPair(item.Symbol, CommonExchangeType.Mexc, MarketType.Futures);
            if (currency == null) continue;
            if (!IsSubscribed(currency)) continue;
            // Only the mark price comes from the ticker stream; the rate, next time and index are
            // kept from what HandleMexcFundingSubscriptionAsync last wrote.
            _fundingCache.TryGetValue(KeyOf(currency), out var current);
            var mark = item.MarkPrice;
            var funding = new FundingData(
                current?.Rate ?? 0m,
                current?.NextFundingTimeUtc ?? UtcNextFundingScheduleRoll(),
                mark,
                current?.IndexPrice);
            Update(currency, funding);
            currency.FuturesMarkPrice = mark;
        }
    }

    private void HandleBybitTickerUpdate(DataEvent<BybitLinearTickerUpdate> data)
    {
        var ticker = data.Data;
        var currency = _exchangeInfoService.GetCurrencyPair(ticker.Symbol, CommonExchangeType.Bybit, MarketType.Futures);
        if (currency == null) return;
        if (!IsSubscribed(currency)) return;
        _fundingCache.TryGetValue(KeyOf(currency), out var current);
        // Fields missing from this update fall back to the cached values, and the pair object is
        // changed only when a value exists.
        var newMark = ticker.MarkPrice ?? current?.MarkPrice;
        var newIndex = ticker.IndexPrice ?? current?.IndexPrice;
        var funding = new FundingData(
            current?.Rate ?? 0m,
            current?.NextFundingTimeUtc ?? UtcNextFundingScheduleRoll(),
            newMark,
            newIndex);
        Update(currency, funding);
        if (newMark.HasValue)
            currency.FuturesMarkPrice = newMark.Value;
        if (newIndex.HasValue)
            currency.FuturesIndexPrice = newIndex.Value;
    }

    private void HandleOkxMarkPriceUpdate(DataEvent<OKXMarkPrice> data)
    {
        var ticker = data.Data;
        var currency = _exchangeInfoService.GetCurrencyPair(ticker.Symbol, CommonExchangeType.OKX, MarketType.Futures);
        if (currency == null) return;
        if (!IsSubscribed(currency)) return;
        _fundingCache.TryGetValue(KeyOf(currency), out var current);
        // The mark is taken as sent, with no cache fallback. The index is kept from the cache, and
        // the funding rate and time come from the OKX REST loop.
        var newMark = ticker.MarkPrice;
        var funding = new FundingData(
            current?.Rate ?? 0m,
            current?.NextFundingTimeUtc ?? UtcNextFundingScheduleRoll(),
            newMark,
            current?.IndexPrice);
        Update(currency, funding);
        if (newMark.HasValue)
            currency.FuturesMarkPrice = newMark.Value;
    }

    /// <summary>Gate.io 퍼페추얼 티커 → 마크가격·인덱스.</summary>
    private void HandleGateIoTickerUpdate(DataEvent<GateIoPerpTickerUpdate[]> data)
    {
        // Only the first element of the array is processed; any further entries in the same event
        // are ignored.
        var ticker = data.Data.FirstOrDefault();
        if (ticker == null) return;
        var currency = _exchangeInfoService.GetCurrencyPair(ticker.Contract, CommonExchangeType.Gate, MarketType.Futures);
        if (currency == null) return;
        if (!IsSubscribed(currency)) return;
        _fundingCache.TryGetValue(KeyOf(currency), out var current);
        // Mark and index are stored as sent and replace the cached values.
        decimal? mark = ticker.MarkPrice;
        decimal? index = ticker.IndexPrice;
        var funding = new FundingData(
            current?.Rate ?? 0m,
            current?.NextFundingTimeUtc ?? UtcNextFundingScheduleRoll(),
            mark,
            index);
        Update(currency, funding);
        if (mark.HasValue)
            currency.FuturesMarkPrice = mark.Value;
        if (index.HasValue)
            currency.FuturesIndexPrice = index.Value;
    }

    /// <summary>Bitget V2 선물 티커 → 마크가격·인덱스(없으면 기존 값 유지).</summary>
    private void HandleBitgetTickerUpdate(DataEvent<BitgetFuturesTickerUpdate[]> data)
    {
        // Only the first ticker of the array is used.
        var ticker = data.Data.FirstOrDefault();
        if (ticker == null) return;
        var currency = _exchangeInfoService.GetCurrencyPair(ticker.Symbol, CommonExchangeType.Bitget, MarketType.Futures);
        if (currency == null) return;
        if (!IsSubscribed(currency)) return;
        _fundingCache.TryGetValue(KeyOf(currency), out var current);
        // A missing mark or index keeps the cached value.
        var mark = ticker.MarkPrice ?? current?.MarkPrice;
        var index = ticker.IndexPrice ?? current?.IndexPrice;
        var funding = new FundingData(
            current?.Rate ?? 0m,
            current?.NextFundingTimeUtc ?? UtcNextFundingScheduleRoll(),
            mark,
            index);
        Update(currency, funding);
        if (mark.HasValue)
            currency.FuturesMarkPrice = mark.Value;
        if (index.HasValue)
            currency.FuturesIndexPrice = index.Value;
    }

    /// <summary>
    /// The pair comes from the closure registered in HandleKucoinSubscriptionAsync, so this handler
    /// does no symbol lookup and no reference check.
    /// </summary>
    private void HandleKucoinMarkIndexUpdate(CurrencyPair currency, DataEvent<KucoinStreamFuturesMarkIndexPrice> data)
    {
        var update = data.Data;
        _fundingCache.TryGetValue(KeyOf(currency), out var current);
        // Mark and index from the update replace the cached ones.
        decimal? mark = update.MarkPrice;
        decimal? index = update.IndexPrice;
        Update(currency, new FundingData(
            current?.Rate ?? 0m,
            current?.NextFundingTimeUtc ?? UtcNextFundingScheduleRoll(),
            mark,
            index));
        if (mark.HasValue)
            currency.FuturesMarkPrice = mark.Value;
        if (index.HasValue)
            currency.FuturesIndexPrice = index.Value;
    }
    #endregion
}
