/*
 * Refreshes cached price, volume and daily-change data for one exchange and market type by calling
 * that exchange's REST client and passing each result to UpdatePriceData. Some branches make one
 * bulk ticker request and map each returned symbol back to a CurrencyPair through
 * symbolsDictionary. Other branches send one request per pair in the given set and update that
 * pair directly. A failed response or a missing field skips the update without raising anything.
 * An exchange and market combination with no case here does nothing.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

public partial class PriceUpdater : IDisposable
{
    /// <summary>
    /// Запрашивает текущие цены для монет и обновляет данные по ним
    /// </summary>
    public async Task RefreshMarketPricesAsync(ExchangeMarketKey key, HashSet<CurrencyPair> pairs)
    {
        // Matches on the exchange and market tuple. A combination with no case falls through the
        // switch and returns without any request.
        switch (key.Exchange, key.MarketType)
        {
            case (CommonExchangeType.Binance, MarketType.Spot):
                // Only Binance spot limits the bulk request to the symbols of the given pairs.
                // Each returned ticker is still resolved through the dictionary rather than
                // matched against the set.
                var binanceSpotTickerResult = await binanceRestClient.SpotApi.ExchangeData.GetTickersAsync(pairs.Select(p => p.Symbol));
                if (binanceSpotTickerResult.Success)
                {
                    foreach (var ticker in binanceSpotTickerResult.Data)
                    {
                        // A ticker symbol that the dictionary does not know for this exchange and
                        // market yields null and is skipped.
                        var currencyPair = symbolsDictionary.GetCurrencyPair(ticker.Symbol, CommonExchangeType.Binance, MarketType.Spot);
                        if (currencyPair is not null)
                            UpdatePriceData(currencyPair, ticker.LastPrice, ticker.Volume, ticker.PriceChangePercent);
                    }
                }
                break;
            case (CommonExchangeType.Binance, MarketType.Futures):
                // Fetches every USD futures ticker without a symbol filter, so the pairs argument
                // is not consulted. The updated pairs are whichever ones the dictionary resolves.
                var binanceFuturesTickerResult = await binanceRestClient.UsdFuturesApi.ExchangeData.GetTickersAsync();
                if (binanceFuturesTickerResult.Success)
                {
                    foreach (var ticker in binanceFuturesTickerResult.Data)
                    {
                        var currencyPair = symbolsDictionary.GetCurrencyPair(ticker.Symbol, CommonExchangeType.Binance, MarketType.Futures);
                        if (currencyPair is not null)
                            UpdatePriceData(currencyPair, ticker.LastPrice, ticker.Volume, ticker.PriceChangePercent);
                    }
                }
                break;
            case (CommonExchangeType.Bybit, MarketType.Spot):
                // Bybit is queried once per pair and each request is awaited in turn, so the
                // refresh time grows with the size of the set.
                foreach (var pair in pairs)
                {
                    var bybitSpotPriceResult = await bybitRestClient.V5Api.ExchangeData.GetSpotTickersAsync(pair.Symbol);
                    if (bybitSpotPriceResult.Success)
                    {
                        // The response carries a list, and only its first entry is used. An empty
                        // list leaves the pair unchanged.
                        var data = bybitSpotPriceResult.Data.List.FirstOrDefault();
                        if (data is not null)
                        {
                            UpdatePriceData(pair, data.LastPrice, data.Volume24h, data.PriceChangePercentag24h);
                        }
                    }
                }
                break;
            case (CommonExchangeType.Bybit, MarketType.Futures):
                foreach (var pair in pairs)
                {
                    // Futures requests use the Linear category. They feed the mark price rather
                    // than the last trade price into the update.
                    var bybitFuturesPriceResult = await bybitRestClient.V5Api.ExchangeData.GetLinearInverseTickersAsync(category: Bybit.Net.Enums.Category.Linear, symbol: pair.Symbol);
                    if (bybitFuturesPriceResult.Success)
                    {
                        var data = bybitFuturesPriceResult.Data.List.FirstOrDefault();
                        if (data is not null)
                        {
                            UpdatePriceData(pair, data.MarkPrice, data.Volume24h, data.PriceChangePercentage24h);
                        }
                    }
                }
                break;
            case (CommonExchangeType.OKX, MarketType.Spot):
                foreach (var pair in pairs)
                {
                    // OKX is queried per pair with the Spot instrument type and the pair's symbol.
                    var okxSwapPriceResult = await okxRestClient.UnifiedApi.ExchangeData.GetTickersAsync(OKX.Net.Enums.InstrumentType.Spot, pair.Symbol);
                    if (okxSwapPriceResult.Success)
                    {
                        var data = okxSwapPriceResult.Data.FirstOrDefault();
                        // Both LastPrice and OpenPrice are nullable and must be present. The
                        // instrument type in the reply, converted by ToCommon, must also equal the
                        // pair's MarketType before anything is written.
                        if (data?.LastPrice is not null && data.OpenPrice is not null)
                            if (pair.MarketType == data.InstrumentType.ToCommon())
                            {
                                // Uses the five-argument overload, which passes the open price and
                                // the last price in place of a ready-made change value. LastPrice
                                // is supplied both as the price and as the last argument.
                                UpdatePriceData(pair, data.LastPrice.Value, data.Volume, data.OpenPrice.Value, data.LastPrice.Value);
                            }
                    }
                }
                break;
            case (CommonExchangeType.OKX, MarketType.Futures):
                foreach (var pair in pairs)
                {
                    // Same flow as the spot branch, but the request uses the Futures instrument
                    // type.
                    var okxSwapPriceResult = await okxRestClient.UnifiedApi.ExchangeData.GetTickersAsync(OKX.Net.Enums.InstrumentType.Futures, pair.Symbol);
                    if (okxSwapPriceResult.Success)
                    {
                        var data = okxSwapPriceResult.Data.FirstOrDefault();
                        if (data?.LastPrice is not null && data.OpenPrice is not null)
                            if (pair.MarketType == data.InstrumentType.ToCommon())
                            {
                                UpdatePriceData(pair, data.LastPrice.Value, data.Volume, data.OpenPrice.Value, data.LastPrice.Value);
                            }
                    }
                }
                break;
            case (CommonExchangeType.Kucoin, MarketType.Spot):
                foreach (var pair in pairs)
                {
                    // KuCoin spot reads 24-hour stats per pair. ChangePrice is passed in the
                    // position where other branches pass a percentage.
                    var kucoinPriceResult = await kucoinRestClient.SpotApi.ExchangeData.Get24HourStatsAsync(pair.Symbol);
                    if (kucoinPriceResult.Success)
                    {
                        var data = kucoinPriceResult.Data;
                        // The result data and all three nullable fields must be present. A single
                        // null among LastPrice, Volume and ChangePrice skips the pair.
                        if (data?.LastPrice is not null && data.Volume is not null && data.ChangePrice is not null)
                        {
                            UpdatePriceData(pair, data.LastPrice.Value, data.Volume.Value, data.ChangePrice.Value);
                        }
                    }
                }
                break;
            case (CommonExchangeType.Kucoin, MarketType.Futures):
                foreach (var pair in pairs)
                {
                    // KuCoin futures reads the contract details per pair, not a ticker endpoint.
                    var kucoinPriceResult = await kucoinRestClient.FuturesApi.ExchangeData.GetContractAsync(pair.Symbol);
                    if (kucoinPriceResult.Success)
                    {
                        var data = kucoinPriceResult.Data;
                        // Only MarkPrice is checked for null. Volume24H and PriceChangePercentage
                        // are passed as they arrive.
                        if (data?.MarkPrice is not null)
                        {
                            UpdatePriceData(pair, data.MarkPrice.Value, data.Volume24H, data.PriceChangePercentage);
                        }
                    }
                }
                break;
            case (CommonExchangeType.Gate, MarketType.Spot):
                // Gate spot fetches all tickers in one call. From here on, branches pass
                // key.Exchange and key.MarketType to the lookup, which equal the matched case
                // values.
                var gateSpotPriceResult = await gateRestClient.SpotApi.ExchangeData.GetTickersAsync();
                if (gateSpotPriceResult.Success)
                {
                    foreach (var ticker in gateSpotPriceResult.Data)
                    {
                        // Pairs are resolved by the ticker's Symbol, and the base-currency volume
                        // is the volume recorded.
                        var currencyPair = symbolsDictionary.GetCurrencyPair(ticker.Symbol, key.Exchange, key.MarketType);
                        if (currencyPair is not null)
                            UpdatePriceData(currencyPair, ticker.LastPrice, ticker.BaseVolume, ticker.ChangePercentage24h);
                    }
                }
                break;
            case (CommonExchangeType.Gate, MarketType.Futures):
                var gateFuturesPriceResult = await gateRestClient.PerpetualFuturesApi.ExchangeData.GetTickersAsync(Constants.Quotations.UsdtQuotation);
                // Gate perpetuals are split by settlement quotation, so two requests are made, one
                // for USDT and one for USD.
                var gateFuturesPriceResult2 = await gateRestClient.PerpetualFuturesApi.ExchangeData.GetTickersAsync(Constants.Quotations.UsdQuotation);
                // Both responses must succeed. If either fails, neither set of tickers is applied.
                if (gateFuturesPriceResult.Success && gateFuturesPriceResult2.Success)
                {
                    foreach (var ticker in gateFuturesPriceResult.Data.Concat(gateFuturesPriceResult2.Data))
                    {
                        // Futures tickers are identified by Contract instead of Symbol when
                        // looking up the pair.
                        var currencyPair = symbolsDictionary.GetCurrencyPair(ticker.Contract, key.Exchange, key.MarketType);
                        if (currencyPair is not null)
                            UpdatePriceData(currencyPair, ticker.LastPrice, ticker.BaseVolume, ticker.ChangePercentage);
                    }
                }
                break;
            case (CommonExchangeType.Bitget, MarketType.Spot):
                // Bitget spot uses the V2 API and fetches every ticker in one request.
                var bitgetSpotTickerResult = await bitgetRestClient.SpotApiV2.ExchangeData.GetTickersAsync();
                if (bitgetSpotTickerResult.Success)
                {
                    foreach (var ticker in bitgetSpotTickerResult.Data)
                    {
                        // ChangePercentage24H is nullable, and a missing value is recorded as 0
                        // change rather than skipping the ticker.
                        var currencyPair = symbolsDictionary.GetCurrencyPair(ticker.Symbol, key.Exchange, key.MarketType);
                        if (currencyPair is not null)
                            UpdatePriceData(currencyPair, ticker.LastPrice, ticker.Volume, ticker.ChangePercentage24H ?? 0);
                    }
                }
                break;
            case (CommonExchangeType.Bitget, MarketType.Futures):
                var bitgetFuturesTickerResult = await bitgetRestClient.FuturesApiV2.ExchangeData.GetTickersAsync(Bitget.Net.Enums.BitgetProductTypeV2.UsdtFutures);
                // As with Gate, futures tickers come from two product types, USDT and USDC, and
                // both calls must succeed before any update.
                var bitgetFuturesTickerResult2 = await bitgetRestClient.FuturesApiV2.ExchangeData.GetTickersAsync(Bitget.Net.Enums.BitgetProductTypeV2.UsdcFutures);
                if (bitgetFuturesTickerResult.Success && bitgetFuturesTickerResult2.Success)
                {
                    foreach (var ticker in bitgetFuturesTickerResult.Data.Concat(bitgetFuturesTickerResult2.Data))
                    {
                        var currencyPair = symbolsDictionary.GetCurrencyPair(ticker.Symbol, key.Exchange, key.MarketType);
                        if (currencyPair is not null)
                            UpdatePriceData(currencyPair, ticker.LastPrice, ticker.Volume, ticker.ChangePercentage24H ?? 0);
                    }
                }
                break;
            case (CommonExchangeType.Mexc, MarketType.Spot):
                // MEXC spot is a single bulk request whose tickers are filtered through the
                // dictionary.
                var mexcSpotTickerResult = await mexcRestClient.SpotApi.ExchangeData.GetTickersAsync();
                if (mexcSpotTickerResult.Success)
                {
                    foreach (var ticker in mexcSpotTickerResult.Data)
                    {
                        var currencyPair = symbolsDictionary.GetCurrencyPair(ticker.Symbol, key.Exchange, key.MarketType);
                        if (currencyPair is not null)
                            UpdatePriceData(currencyPair, ticker.LastPrice, ticker.Volume, ticker.PriceChangePercentage);
                    }
                }
                break;
            case (CommonExchangeType.Mexc, MarketType.Futures):
                // MEXC futures passes the 24-hour volume field and ChangePercentage from the
                // futures ticker.
                var mexcFuturesTickerResult = await mexcRestClient.FuturesApi.ExchangeData.GetTickersAsync();
                if (mexcFuturesTickerResult.Success)
                {
                    foreach (var ticker in mexcFuturesTickerResult.Data)
                    {
                        var currencyPair = symbolsDictionary.GetCurrencyPair(ticker.Symbol, key.Exchange, key.MarketType);
                        if (currencyPair is not null)
                            UpdatePriceData(currencyPair, ticker.LastPrice, ticker.Volume24h, ticker.ChangePercentage);
                    }
                }
                break;
            case (CommonExchangeType.HyperLiquid, MarketType.Spot):
                // HyperLiquid returns exchange info and tickers together, and only the Tickers
                // collection is read here.
                var hyperLiquidSpotTickerResult = await hyperLiquidRestClient.SpotApi.ExchangeData.GetExchangeInfoAndTickersAsync();
                if (hyperLiquidSpotTickerResult.Success)
                {
                    foreach (var ticker in hyperLiquidSpotTickerResult.Data.Tickers)
                    {
                        // The change argument is computed as mark price divided by previous-day
                        // price, so a mark of 105 against 100 passes 1.05. The mark price also
                        // stands in for the last price.
                        var currencyPair = symbolsDictionary.GetCurrencyPair(ticker.Symbol, key.Exchange, key.MarketType);
                        if (currencyPair is not null)
                            UpdatePriceData(currencyPair, ticker.MarkPrice, ticker.BaseVolume, ticker.MarkPrice / ticker.PreviousDayPrice);
                    }
                }
                break;
            case (CommonExchangeType.HyperLiquid, MarketType.Futures):
                // Futures follows the spot flow but takes its tickers from the futures API.
                var hyperLiquidFutureTickerResult = await hyperLiquidRestClient.FuturesApi.ExchangeData.GetExchangeInfoAndTickersAsync();
                if (hyperLiquidFutureTickerResult.Success)
                {
                    foreach (var ticker in hyperLiquidFutureTickerResult.Data.Tickers)
                    {
                        // Futures records NotionalVolume as the volume, whereas the spot branch
                        // uses BaseVolume. The change value is the same mark-to-previous-day
                        // ratio.
                        var currencyPair = symbolsDictionary.GetCurrencyPair(ticker.Symbol, key.Exchange, key.MarketType);
                        if (currencyPair is not null)
                            UpdatePriceData(currencyPair, ticker.MarkPrice, ticker.NotionalVolume, ticker.MarkPrice / ticker.PreviousDayPrice);
                    }
                }
                break;
        }
    }
}
