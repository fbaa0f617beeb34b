/*
 * Refreshes ticker data for one exchange market. GetSymbols picks the exchange and market type
 * from the key and fetches tickers through the matching market-data service. Each requested pair
 * that it finds goes to UpdateOrDeletePriceFromOrigins, along with the response's
 * ShortRequestResponse and a PriceInfo built from that exchange's own fields. Most branches make
 * one bulk request and then search the result for each pair; the Kucoin branches request each pair
 * separately. Any exception thrown in the body is caught and logged as a warning rather than
 * passed to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using GateIo.Net.Objects.Models;
using Bitget.Net.Objects.Models.V2;
using Mexc.Net.Objects.Models.Spot;
using Mexc.Net.Objects.Models.Futures;
using HyperLiquid.Net.Objects.Models;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

public partial class PriceUpdater : IDisposable
{
    /// <summary>
    /// Symbols is the set of pairs to look up. A pair the exchange does not return is skipped with
    /// no update call, so this method neither changes nor removes its stored data. Every
    /// UpdateOrDeletePriceFromOrigins call uses the plain Base+Quote string as the pair name,
    /// whatever symbol format the exchange uses. For an exchange type the switch does not list,
    /// only the start and end messages are logged.
    /// </summary>
    public async Task GetSymbols(ExchangeMarketKey key, HashSet<CurrencyPair> Symbols)
    {
        // The try covers the whole dispatch. A NotSupportedException from an unsupported market
        // type, a null Symbols set, or a failure inside a service or update call all end up as one
        // warning log entry instead of an exception.
        try
        {
            wrapperLogger.LogInformation($"Начало обновления цен для {key}");
            
            // Both values come from key.ExchangeMarket, and GetMarketType also receives
            // key.Exchange. Every case below branches on these two values. The Gate and Bitget
            // futures branches also read the raw ExchangeMarket.
            var exchangeType = key.ExchangeMarket.GetExchangeType();
            var marketType = key.ExchangeMarket.GetMarketType(key.Exchange);

            // There is no default case. An exchange type not listed here leaves the switch with no
            // request made, and the finally block still logs completion.
            switch (exchangeType)
            {
                case CommonExchangeType.Binance:
                    if (marketType == MarketType.Spot)
                    {
                        // One request returns tickers for the whole spot market. It is made before
                        // Symbols is looked at, so it runs even when the set is empty.
                        var response = await _binanceMarketDataSpotService.GetTickersAsync();
                        // On an error the whole method returns. Because the return sits inside the
                        // try, the finally block still writes the completion log.
                        if (IsResponseError(key, response.Error)) return;

                        // The full ticker list is kept and searched once for each requested pair.
                        var tickers = response.Data;
                        foreach (var symbol in Symbols)
                        {
                            // The lookup is a case-insensitive linear scan for each pair, so the
                            // cost grows as pairs times tickers. For example, Base BTC and Quote
                            // USDT look for BTCUSDT. If two entries matched, FirstOrDefault would
                            // take the first.
                            var ticker = tickers.FirstOrDefault(t => string.Equals(t.Symbol, $"{symbol.Base}{symbol.Quote}",
                                    StringComparison.OrdinalIgnoreCase));
                            // A pair missing from the response is skipped, and this call leaves
                            // its existing data untouched.
                            if (ticker == null) continue;

                            // The timestamp comes from the ticker itself. Binance spot has no
                            // second volume or funding data, so the last three PriceInfo slots are
                            // null.
                            UpdateOrDeletePriceFromOrigins(key, response.ShortRequestResponse, null, $"{symbol.Base}{symbol.Quote}", new PriceInfo(
                                        ticker.Timestamp,
                                        ticker.LastPrice,
                                        ticker.PriceChange,
                                        ticker.PriceChangePercent,
                                        ticker.HighPrice,
                                        ticker.LowPrice, 
                                        ticker.QuoteVolume,
                                        null,
                                        null,
                                        null
                                    ));
                        }
                    }
                    else if (marketType == MarketType.LinearInverseFutures)
                    {
                        // Futures use a separate service but follow the same flow and concatenated
                        // symbol format as spot.
                        var response = await _binanceMarketDataFuturesService.GetTickersAsync();
                        if (IsResponseError(key, response.Error)) return;

                        var tickers = response.Data;
                        foreach (var symbol in Symbols)
                        {
                            var ticker = tickers.FirstOrDefault(t => string.Equals(t.Symbol, $"{symbol.Base}{symbol.Quote}",
                                    StringComparison.OrdinalIgnoreCase));
                            if (ticker == null) continue;

                            UpdateOrDeletePriceFromOrigins(key, response.ShortRequestResponse, null, $"{symbol.Base}{symbol.Quote}", new PriceInfo(
                                        ticker.Timestamp,
                                        ticker.LastPrice,
                                        ticker.PriceChange,
                                        ticker.PriceChangePercent,
                                        ticker.HighPrice,
                                        ticker.LowPrice, 
                                        ticker.QuoteVolume,
                                        null,
                                        null,
                                        null
                                    ));
                        }
                    }
                    else
                        throw new NotSupportedException($"Неподдерживаемый тип рынка: {marketType}");
                    // This is reached only after one of the two supported market types has run;
                    // any other type throws first.
                    break;

                case CommonExchangeType.Bybit:
                    if (marketType == MarketType.Spot)
                    {
                        var response = await _bybitMarketDataSpotService.GetTickersAsync();
                        if (IsResponseError(key, response.Error)) return;

                        // Bybit nests the ticker list under Data.Result.List, one level deeper
                        // than the Binance responses.
                        var tickers = response.Data.Result.List;
                        foreach (var symbol in Symbols)
                        {
                            var ticker = tickers.FirstOrDefault(t => string.Equals(t.Symbol, $"{symbol.Base}{symbol.Quote}",
                                    StringComparison.OrdinalIgnoreCase));
                            if (ticker == null) continue;

                            // Bybit tickers are not given a time of their own. The response's
                            // CreateTime is used, falling back to the current UTC time when it is
                            // null, so every pair from one response shares one timestamp. Both
                            // base and quote volumes are passed.
                            UpdateOrDeletePriceFromOrigins(key, response.ShortRequestResponse, null, $"{symbol.Base}{symbol.Quote}", new PriceInfo(
                                        response.Data.Result.CreateTime ?? DateTime.UtcNow,
                                        ticker.LastPrice,
                                        ticker.PriceDelta,
                                        ticker.PriceDeltaPercentage,
                                        ticker.HighPrice24H,
                                        ticker.LowPrice24H, 
                                        ticker.BasePriceVolume,
                                        ticker.QuotePriceVolume,
                                        null,
                                        null
                                    ));
                        }
                    }
                    else if (marketType == MarketType.LinearInverseFutures)
                    {
                        // This is the Bybit futures request. Besides the price fields, this branch
                        // fills the two trailing slots from NextFundingRate and NextFundingTime.
                        var response = await _bybitMarketDataFuturesService.GetTickersLinearInverseAsync();
                        if (IsResponseError(key, response.Error)) return;

                        var tickers = response.Data.Result.List;
                        foreach (var symbol in Symbols)
                        {
                            var ticker = tickers.FirstOrDefault(t => string.Equals(t.Symbol, $"{symbol.Base}{symbol.Quote}",
                                    StringComparison.OrdinalIgnoreCase));
                            if (ticker == null) continue;

                            UpdateOrDeletePriceFromOrigins(key, response.ShortRequestResponse, null, $"{symbol.Base}{symbol.Quote}", new PriceInfo(
                                        response.Data.Result.CreateTime ?? DateTime.UtcNow,
                                        ticker.LastPrice,
                                        ticker.PriceDelta,
                                        ticker.PriceDeltaPercentage,
                                        ticker.HighPrice24H,
                                        ticker.LowPrice24H, 
                                        ticker.BasePriceVolume,
                                        ticker.QuotePriceVolume,
                                        ticker.NextFundingRate,
                                        ticker.NextFundingTime
                                    ));
                        }
                    }
                    else
                        throw new NotSupportedException($"Неподдерживаемый тип рынка: {marketType}");
                    break;

                case CommonExchangeType.OKX:
                    // OKX is handled only for futures. A spot key throws here, and the catch turns
                    // that into a warning.
                    if (marketType != MarketType.LinearInverseFutures)
                        throw new NotSupportedException($"Okx не поддерживается {marketType}");

                    // The names response2 and tickers2 avoid a clash. All switch sections share
                    // one scope, so declaring response or tickers at this level would conflict
                    // with the same names in the nested blocks of the other cases.
                    var response2 = await _okxMarketDataService.GetTickersAsync();
                    if (IsResponseError(key, response2.Error)) return;

                    // One bulk request serves every requested pair, as in the Binance and Bybit
                    // branches.
                    var tickers2 = response2.Data;
                    foreach (var symbol in Symbols)
                    {
                        // After the guard above, marketType is always futures here, so the
                        // instrument id takes the swap form. Base BTC and Quote USDT give
                        // BTC-USDT-SWAP, but the pair is still stored as BTCUSDT.
                        var instId = marketType == MarketType.LinearInverseFutures
                            ? $"{symbol.Base}-{symbol.Quote}-SWAP"
                            : $"{symbol.Base}-{symbol.Quote}";

                        var ticker = tickers2.FirstOrDefault(t => string.Equals(t.Symbol, instId, StringComparison.OrdinalIgnoreCase));
                        if (ticker == null) continue;

                        // Change24H is multiplied by 100 before it is stored, so 0.015 becomes
                        // 1.5. No absolute change is passed, and the only volume passed is
                        // Volume24HQuote.
                        UpdateOrDeletePriceFromOrigins(key, response2.ShortRequestResponse, null, $"{symbol.Base}{symbol.Quote}", new PriceInfo(
                                    ticker.Timestamp,
                                    ticker.LastPrice,
                                    null,
                                    ticker.Change24H * 100,
                                    ticker.HighPrice24H,
                                    ticker.LowPrice24H,
                                    ticker.Volume24HQuote,
                                    null,
                                    null,
                                    null
                                ));
                    }
                    break;

                case CommonExchangeType.Kucoin:
                    if (marketType == MarketType.Spot)
                    {
                        // Kucoin makes one request per pair rather than one bulk request. Symbols
                        // is walked before any call is made, so an empty set makes no request at
                        // all.
                        foreach (var symbol in Symbols)
                        {
                            // Spot symbols are hyphenated: BTC and USDT give BTC-USDT.
                            var response = await _kucoinMarketDataSpotService.GetPriceStats(new KucoinRequest($"{symbol.Base}-{symbol.Quote}"));
                            // Unlike the bulk branches, an error here uses continue. A failure for
                            // one pair does not stop the remaining pairs from being requested.
                            if (IsResponseError(key, response.Error)) continue;

                            var ticker = response.Data;
                            // ChangeRate goes into the change slot as received. ChangePercentage
                            // is multiplied by 100, so 0.02 becomes 2.
                            UpdateOrDeletePriceFromOrigins(key, response.ShortRequestResponse, null, $"{symbol.Base}{symbol.Quote}", new PriceInfo(
                                        response.Data.Timestamp,
                                        ticker.LastPrice,
                                        ticker.ChangeRate,
                                        ticker.ChangePercentage * 100,
                                        ticker.HighPrice,
                                        ticker.LowPrice,
                                        ticker.QuoteNominalVolume,
                                        null,
                                        null,
                                        null
                                    ));
                        }
                    }
                    else if (marketType == MarketType.LinearInverseFutures)
                    {
                        foreach (var symbol in Symbols)
                        {
                            // Futures symbols join base and quote with an M suffix: BTC and USDT
                            // give BTCUSDTM. The stored pair name drops the suffix and stays
                            // BTCUSDT.
                            var response = await _kucoinMarketDataFuturesService.GetAggregatedSymbol(new KucoinSymbolRequest($"{symbol.Base}{symbol.Quote}M"));
                            if (IsResponseError(key, response.Error)) continue;

                            var t2 = response.Data;
                            // Here ChangePercentage is passed without the multiplication used in
                            // the spot branch, and no absolute change is given.
                            UpdateOrDeletePriceFromOrigins(key, response.ShortRequestResponse, null, $"{symbol.Base}{symbol.Quote}", new PriceInfo(
                                        t2.Timestamp,
                                        t2.LastPrice,
                                        null,
                                        t2.ChangePercentage,
                                        t2.HighPrice,
                                        t2.LowPrice,
                                        t2.QuoteNominalVolume,
                                        null,
                                        null,
                                        null
                                    ));
                        }
                    }
                    else
                        throw new NotSupportedException($"Неподдерживаемый тип рынка: {marketType}");
                    break;

                case CommonExchangeType.Gate:
                    if (marketType == MarketType.Spot)
                    {
                        // Gate spot returns all tickers in one call.
                        var response = await _gateIoMarketDataSpotService.GetTickerAsync();
                        if (IsResponseError(key, response.Error)) return;

                        GateIoTicker[] tickers = response.Data;
                        foreach (var symbol in Symbols)
                        {
                            // Gate names pairs with an underscore, so BTC and USDT are looked up
                            // as BTC_USDT.
                            var ticker = tickers.FirstOrDefault(t => string.Equals(t.CurrencyPair, $"{symbol.Base}_{symbol.Quote}",
                                    StringComparison.OrdinalIgnoreCase));
                            if (ticker == null) continue;

                            // The timestamp is the response's own, shared by every pair. Both
                            // quote and base 24-hour volumes are passed.
                            UpdateOrDeletePriceFromOrigins(key, response.ShortRequestResponse, null, $"{symbol.Base}{symbol.Quote}", new PriceInfo(
                                        response.Timestamp,
                                        ticker.LastPrice,
                                        null,
                                        ticker.Weighted24HAverage,
                                        ticker.HighPrice,
                                        ticker.LowPrice,
                                        ticker.QuoteVolume24Hours,
                                        ticker.BaseVolume24Hours,
                                        null,
                                        null
                                    ));
                        }
                    }
                    else if (marketType == MarketType.LinearInverseFutures)
                    {
                        // The contract set is chosen from the market's enum name. A market whose
                        // name ends in _USDT reads USDT contracts; any other futures market reads
                        // BTC contracts.
                        var isUsdt = key.ExchangeMarket.ToString().EndsWith("_USDT");
                        var response = isUsdt
                            ? await _gateIoMarketDataPerpetualService.GetTickerAvailableUsdtContractsAsync()
                            : await _gateIoMarketDataPerpetualService.GetTickerAvailableBtcContractsAsync();

                        if (IsResponseError(key, response.Error)) return;

                        GateIoPerpTicker[] tickers = response.Data;
                        foreach (var symbol in Symbols)
                        {
                            // Contracts are matched on FuturesContract, using the same underscore
                            // form as spot.
                            var ticker = tickers.FirstOrDefault(t => string.Equals(t.FuturesContract, $"{symbol.Base}_{symbol.Quote}",
                                    StringComparison.OrdinalIgnoreCase));
                            if (ticker == null) continue;

                            // FundingRate fills the funding-rate slot. No funding time is read
                            // here, so that slot is null.
                            UpdateOrDeletePriceFromOrigins(key, response.ShortRequestResponse, null, $"{symbol.Base}{symbol.Quote}", new PriceInfo(
                                        response.Timestamp,
                                        ticker.LastPrice,
                                        null,
                                        ticker.ChangePercentage,
                                        ticker.HighPrice,
                                        ticker.LowPrice,
                                        ticker.Volume24Hours,
                                        null,
                                        ticker.FundingRate,
                                        null
                                    ));
                        }
                    }
                    else
                        throw new NotSupportedException($"Неподдерживаемый тип рынка: {marketType}");
                    break;

                case CommonExchangeType.Bitget:
                    if (marketType == MarketType.Spot)
                    {
                        // All Bitget spot tickers come from this single call and are searched per
                        // pair, as in the Binance branch.
                        var response = await _bitgetMarketDataSpotService.GetTickerAsync("");
                        if (IsResponseError(key, response.Error)) return;

                        BitgetTicker[] tickers = response.Data;
                        foreach (var symbol in Symbols)
                        {
                            var ticker = tickers.FirstOrDefault(t => string.Equals(t.Symbol, $"{symbol.Base}{symbol.Quote}",
                                    StringComparison.OrdinalIgnoreCase));

                            if (ticker == null) continue;

                            // The ticker timestamp is used, and both QuoteVolume and Volume are
                            // passed as the two volume slots.
                            UpdateOrDeletePriceFromOrigins(key, response.ShortRequestResponse, null, $"{symbol.Base}{symbol.Quote}", new PriceInfo(
                                        ticker.Timestamp,
                                        ticker.LastPrice,
                                        null,
                                        ticker.OpenUtcPrice,
                                        ticker.HighPrice,
                                        ticker.LowPrice,
                                        ticker.QuoteVolume,
                                        ticker.Volume,
                                        null,
                                        null
                                    ));
                        }
                    }
                    else if (marketType == MarketType.LinearInverseFutures)
                    {
                        // This maps the market to a Bitget product type. Bitget_USDT gives
                        // UsdtFutures, Bitget_USDC gives UsdcFutures, and any other market falls
                        // back to CoinFutures.
                        var productType = key.ExchangeMarket switch
                        {
                            CommonExchangeMarket.Bitget_USDT => ProductType.UsdtFutures,
                            CommonExchangeMarket.Bitget_USDC => ProductType.UsdcFutures,
                            _ => ProductType.CoinFutures
                        };
                        
                        // Only tickers of the chosen product type are returned, so a pair listed
                        // under another product type is skipped.
                        var response = await _bitgetMarketDataPerpetualService.GetTickersAsync(productType);
                        if (IsResponseError(key, response.Error)) return;
                 
                        BitgetFuturesTicker[] tickers = response.Data;
                        foreach (var symbol in Symbols)
                        {
                            var ticker = tickers.FirstOrDefault(t => string.Equals(t.Symbol, $"{symbol.Base}{symbol.Quote}",
                                    StringComparison.OrdinalIgnoreCase));

                            if (ticker == null) continue;

                            // This follows the spot field layout, and also passes FundingRate and
                            // NextFundingTime in the two trailing slots.
                            UpdateOrDeletePriceFromOrigins(key, response.ShortRequestResponse, null, $"{symbol.Base}{symbol.Quote}", new PriceInfo(
                                        ticker.Timestamp,
                                        ticker.LastPrice,
                                        null,
                                        ticker.OpenUtcPrice,
                                        ticker.HighPrice,
                                        ticker.LowPrice,
                                        ticker.QuoteVolume,
                                        ticker.Volume,
                                        ticker.FundingRate,
                                        ticker.NextFundingTime
                                    ));
                        }
                    }
                    else
                        throw new NotSupportedException($"Неподдерживаемый тип рынка: {marketType}");
                    break;

                case CommonExchangeType.Mexc:
                    if (marketType == MarketType.Spot)
                    {
                        // Mexc spot follows the bulk pattern: one request, then a case-insensitive
                        // concatenated-symbol lookup per pair.
                        var response = await _mexcMarketDataSpotService.GetTickersAsync();
                        if (IsResponseError(key, response.Error)) return;

                        MexcTicker[] tickers = response.Data;
                        foreach (var symbol in Symbols)
                        {
                            var ticker = tickers.FirstOrDefault(t => string.Equals(t.Symbol, $"{symbol.Base}{symbol.Quote}",
                                    StringComparison.OrdinalIgnoreCase));
                            if (ticker == null) continue;

                            // No timestamp is passed for Mexc spot pairs. Only the quote volume is
                            // given, and every funding slot is null.
                            UpdateOrDeletePriceFromOrigins(key, response.ShortRequestResponse, null, $"{symbol.Base}{symbol.Quote}", new PriceInfo(null,
                                        ticker.LastPrice,
                                        null,
                                        ticker.PriceChangePercent,
                                        ticker.HighPrice,
                                        ticker.LowPrice,
                                        ticker.QuoteVolume,
                                        null,
                                        null,
                                        null
                                    ));
                        }
                    }
                    else if (marketType == MarketType.LinearInverseFutures)
                    {
                        // Mexc futures make their own bulk request and match on the same
                        // concatenated symbol form.
                        var response = await _mexcMarketDataFuturesService.GetTickersAsync();
                        if (IsResponseError(key, response.Error)) return;

                        MexcFuturesTicker[] tickers = response.Data;
                        foreach (var symbol in Symbols)
                        {
                            var ticker = tickers.FirstOrDefault(t => string.Equals(t.Symbol, $"{symbol.Base}{symbol.Quote}",
                                    StringComparison.OrdinalIgnoreCase));
                            if (ticker == null) continue;

                            // High and low are null for Mexc futures. Volume24 and Amount24 fill
                            // the two volume slots, FundingRate fills the funding-rate slot, and
                            // the funding time stays null.
                            UpdateOrDeletePriceFromOrigins(key, response.ShortRequestResponse, null, $"{symbol.Base}{symbol.Quote}", new PriceInfo(
                                        ticker.Timestamp,
                                        ticker.LastPrice,
                                        null,
                                        ticker.RiseFallRate,
                                        null,
                                        null,
                                        ticker.Volume24,
                                        ticker.Amount24,
                                        ticker.FundingRate,
                                        null
                                    ));
                        }
                    }
                    else
                        throw new NotSupportedException($"Неподдерживаемый тип рынка: {marketType}");
                    break;

                case CommonExchangeType.HyperLiquid:
                    if (marketType == MarketType.Spot)
                    {
                        // The spot branch uses _hyperliquidMarketDataService2, while the futures
                        // branch below uses _hyperliquidMarketDataService. Both results hold their
                        // ticker list under Tickers.
                        var response = await _hyperliquidMarketDataService2.GetInfoAndTickersAsync();
                        if (IsResponseError(key, response.Error)) return;

                        HyperLiquidExchangeInfoAndTickers tickers = response.Data;
                        foreach (var symbol in Symbols)
                        {
                            // Spot symbols are compared after /USDC is removed, so only the base
                            // is matched. For Base ABC the ticker ABC/USDC matches whatever Quote
                            // holds.
                            var ticker = tickers.Tickers.FirstOrDefault(t => string.Equals(t.Symbol.Replace("/USDC", ""), $"{symbol.Base}",
                                    StringComparison.OrdinalIgnoreCase));
                            if (ticker == null) continue;

                            // No ticker time is read, so the current UTC time is used. MidPrice
                            // fills the last-price slot, and high and low are null for spot.
                            UpdateOrDeletePriceFromOrigins(key, response.ShortRequestResponse, null, $"{symbol.Base}{symbol.Quote}", new PriceInfo(
                                        DateTime.UtcNow,
                                        ticker.MidPrice,
                                        ticker.DayPriceChange,
                                        ticker.PriceChange24H,
                                        null,
                                        null,
                                        ticker.Volume24H,
                                        ticker.UsdVolume24H,
                                        null,
                                        null
                                    ));
                        }
                    }
                    else if (marketType == MarketType.LinearInverseFutures)
                    {
                        var response = await _hyperliquidMarketDataService.GetFuturesInfoAndTickersAsync();
                        if (IsResponseError(key, response.Error)) return;

                        HyperLiquidFuturesExchangeInfoAndTickers tickers = response.Data;
                        foreach (var symbol in Symbols)
                        {
                            // Futures tickers are matched on the bare base name, so Base ABC
                            // matches symbol ABC and the quote plays no part in the lookup.
                            var ticker = tickers.Tickers.FirstOrDefault(t => string.Equals(t.Symbol, $"{symbol.Base}",
                                    StringComparison.OrdinalIgnoreCase));
                            if (ticker == null) continue;

                            // Unlike spot, the 24-hour high and low are passed here. The funding
                            // slots stay null.
                            UpdateOrDeletePriceFromOrigins(key, response.ShortRequestResponse, null, $"{symbol.Base}{symbol.Quote}", new PriceInfo(
                                        DateTime.UtcNow,
                                        ticker.MidPrice,
                                        ticker.DayPriceChange,
                                        ticker.PriceChange24H,
                                        ticker.HighPrice24H,
                                        ticker.LowPrice24H,
                                        ticker.Volume24H,
                                        ticker.UsdVolume24H,
                                        null,
                                        null
                                    ));
                        }
                    }
                    else
                        throw new NotSupportedException($"Неподдерживаемый тип рынка: {marketType}");
                    break;
            }
        }
        catch (Exception ex)
        {
            // The message, inner message and stack trace are joined with no separator, and a
            // missing inner exception adds an empty piece. Because the exception is only logged,
            // the caller's await completes normally.
            wrapperLogger.LogWarning($"{ex.Message}{ex.InnerException?.Message ?? ""}{ex.StackTrace}");
        }
        finally
        {
            // This runs after success, after an early return on a response error, and after a
            // caught exception. Each start message therefore gets a matching completion message.
            wrapperLogger.LogInformation($"Обновление цен для {key} завершено");
        }
    }
}
