/*
 * Fetches one REST ticker snapshot for a single currency pair and passes its price, 24-hour volume
 * and change figure to HandleData. The pair's exchange type picks the exchange's REST client, and
 * its market type picks the spot or perpetual endpoint. Every failed call, empty result list or
 * unmatched market type ends at a break inside the switch, so the method returns quietly with no
 * update and no exception. Mexc, HTX, Blofin, Aster and any other exchange type make no request at
 * all.
 */
using Bitget.Net.Clients;
using BingX.Net.Clients;
using BinanceClient = Binance.Net.Clients.BinanceRestClient;
using Bitget.Net.Objects.Models.V2;
using BitMart.Net.Clients;
using Bybit.Net.Clients;
using Bybit.Net.Enums;
using Bybit.Net.Objects.Models.V5;
using CryptoExchange.Net.Objects;
using GateIo.Net.Clients;
using HuobiClient = HTX.Net.Clients.HTXRestClient;
using Kraken.Net.Clients;
using Kucoin.Net.Clients;
using Mexc.Net.Clients;
using OKX.Net.Clients;
using OKX.Net.Objects.Market;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Services.Market;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using BloFin.Net.Clients;
using Primitives = JalbeDex.ApplicationCore.Primitives;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

public partial class PriceUpdater : IDisposable
{
    /// <summary>
    /// Awaits at most one exchange request per call. Only Spot and Perpetual market types lead to a
    /// request; any other market type falls through to the closing break of its case.
    /// </summary>
    private async Task GetPriceAsync(CurrencyPair inst)
    {
        switch (inst.ExchangeType)
        {
            case Primitives.Enums.Trade.CommonExchangeType.Binance:
                if (inst.MarketType == Primitives.Enums.Trade.MarketType.Perpetual)
                {
                    WebCallResult<Binance.Net.Interfaces.IBinance24HPrice> priceResBin = await binanceClient.UsdFuturesApi.ExchangeData.GetTickerAsync(inst.Symbol);
                    // A break here leaves the whole switch, so an unsuccessful call skips
                    // HandleData entirely. It is not retried or logged, and the last handled
                    // values are not touched.
                    if (!priceResBin.Success) break;
                    var ticker = priceResBin.Data;
                    HandleData(inst, ticker.LastPrice, ticker.Volume, ticker.PriceChangePercent);
                }
                else if (inst.MarketType == Primitives.Enums.Trade.MarketType.Spot)
                {
                    WebCallResult<Binance.Net.Interfaces.IBinanceTick> priceRes = await binanceClient.SpotApi.ExchangeData.GetTickerAsync(inst.Symbol);
                    if (!priceRes.Success) break;
                    var ticker = priceRes.Data;
                    HandleData(inst, ticker.LastPrice, ticker.Volume, ticker.PriceChangePercent);
                }
                break;
            case Primitives.Enums.Trade.CommonExchangeType.Bybit:
                if (inst.MarketType == Primitives.Enums.Trade.MarketType.Spot)
                {
                    WebCallResult<BybitResponse<BybitSpotTicker>> priceResBybS = await bybitClient.V5Api.ExchangeData.GetSpotTickersAsync(inst.Symbol);
                    if (!priceResBybS.Success) break;
                    // The tickers endpoint returns a list even when it is filtered by one symbol.
                    // The first entry is used, and an empty list ends the case at the null check
                    // below.
                    BybitSpotTicker? ticker = priceResBybS.Data.List.FirstOrDefault();
                    if (ticker is null) break;
                    HandleData(inst, ticker.LastPrice, ticker.Volume24h, ticker.PriceChangePercentag24h);
                }
                else if (inst.MarketType == Primitives.Enums.Trade.MarketType.Perpetual)
                {
                    WebCallResult<BybitResponse<BybitLinearInverseTicker>> priceResBybP =
                        await bybitClient.V5Api.ExchangeData.GetLinearInverseTickersAsync(Category.Linear, inst.Symbol);
                    if (!priceResBybP.Success) break;
                    var ticker = priceResBybP.Data.List.FirstOrDefault();
                    if (ticker is null) break;
                    // Bybit perpetuals report MarkPrice as the price, while Bybit spot uses
                    // LastPrice.
                    HandleData(inst, ticker.MarkPrice, ticker.Volume24h, ticker.PriceChangePercentage24h);
                }
                break;
            case Primitives.Enums.Trade.CommonExchangeType.OKX:
                if (inst.MarketType == Primitives.Enums.Trade.MarketType.Spot ||
                    inst.MarketType == Primitives.Enums.Trade.MarketType.Perpetual)
                {
                    // A single unified OKX endpoint serves both spot and perpetual symbols, so the
                    // market type is checked against the response afterwards.
                    WebCallResult<OKXTicker> priceResOkx = await okxClient.UnifiedApi.ExchangeData.GetTickerAsync(inst.Symbol);
                    if (!priceResOkx.Success) break;
                    var ticker = priceResOkx.Data;
                    // Without a last or open price, no update is possible. The comparison drops a
                    // ticker whose instrument type, mapped with TradeMapper.ToCommon, differs from
                    // the pair's market type. For example, a pair marked Spot whose symbol
                    // resolves to a non-spot instrument is ignored.
                    if (ticker?.LastPrice is null || ticker.OpenPrice is null ||
                        inst.MarketType != TradeMapper.ToCommon(ticker.InstrumentType)) break;
                    // OKX gives no percent change here, so this overload takes the open price and
                    // the last price instead. LastPrice is passed twice: once as the price and
                    // once as the closing value.
                    HandleData(inst, ticker.LastPrice.Value, ticker.Volume, ticker.OpenPrice.Value, ticker.LastPrice.Value);
                }

                break;
            case Primitives.Enums.Trade.CommonExchangeType.Kucoin:
                if (inst.MarketType == Primitives.Enums.Trade.MarketType.Spot)
                {
                    WebCallResult<Kucoin.Net.Objects.Models.Spot.Kucoin24HourStat> priceResKucoinSpot = await kucoinClient.SpotApi.ExchangeData.Get24HourStatsAsync(inst.Symbol);
                    if (!priceResKucoinSpot.Success) break;
                    var ticker = priceResKucoinSpot.Data;
                    // Each missing KuCoin statistic becomes 0. A response with no LastPrice is
                    // therefore reported as a price of 0 and is not skipped.
                    HandleData(inst, ticker.LastPrice ?? 0, ticker.Volume ?? 0, ticker.ChangePercentage ?? 0);
                }
                else if (inst.MarketType == Primitives.Enums.Trade.MarketType.Perpetual)
                {
                    // KuCoin futures read the contract description rather than a ticker. Its mark
                    // price, 24-hour volume and change percentage come from that object.
                    WebCallResult<Kucoin.Net.Objects.Models.Futures.KucoinContract> priceResKucoinFut = await kucoinClient.FuturesApi.ExchangeData.GetContractAsync(inst.Symbol);
                    if (!priceResKucoinFut.Success) break;
                    var contract = priceResKucoinFut.Data;
                    // Only MarkPrice is nullable-coalesced. A null mark price yields a price of 0.
                    HandleData(inst, contract.MarkPrice ?? 0, contract.Volume24H, contract.PriceChangePercentage);
                }
                break;
            case Primitives.Enums.Trade.CommonExchangeType.Gate:
                if (inst.MarketType == Primitives.Enums.Trade.MarketType.Spot)
                {
                    WebCallResult<GateIo.Net.Objects.Models.GateIoTicker[]> priceResGioSpot = await gateIoClient.SpotApi.ExchangeData.GetTickersAsync(inst.Symbol);
                    if (!priceResGioSpot.Success) break;
                    var ticker = priceResGioSpot.Data.FirstOrDefault();
                    if (ticker is null) break;
                    // Gate spot volume is the base-currency volume. The perpetual branch below
                    // reads its own BaseVolume and a differently named change field.
                    HandleData(inst, ticker.LastPrice, ticker.BaseVolume, ticker.ChangePercentage24h);
                }
                else if (inst.MarketType == Primitives.Enums.Trade.MarketType.Perpetual)
                {
                    WebCallResult<GateIo.Net.Objects.Models.GateIoPerpTicker[]> priceResGioFut =
                        await gateIoClient.PerpetualFuturesApi.ExchangeData.GetTickersAsync(inst.Symbol);
                    if (!priceResGioFut.Success) break;
                    var ticker = priceResGioFut.Data.FirstOrDefault();
                    if (ticker is null) break;
                    HandleData(inst, ticker.LastPrice, ticker.BaseVolume, ticker.ChangePercentage);
                }

                break;
            case Primitives.Enums.Trade.CommonExchangeType.Bitget:
                if (inst.MarketType == Primitives.Enums.Trade.MarketType.Spot)
                {
                    WebCallResult<Bitget.Net.Objects.Models.V2.BitgetTicker[]> priceResBitgS =
                        await bitgetClient.SpotApiV2.ExchangeData.GetTickersAsync(inst.Symbol);
                    if (!priceResBitgS.Success) break;
                    BitgetTicker? ticker = priceResBitgS.Data.FirstOrDefault();
                    if (ticker is null) break;
                    // A missing 24-hour change is sent as 0, which cannot be told apart from a
                    // real 0% move.
                    HandleData(inst, ticker.LastPrice, ticker.Volume, ticker.ChangePercentage24H ?? 0);
                }

                else if (inst.MarketType == Primitives.Enums.Trade.MarketType.Perpetual)
                {
                    WebCallResult<BitgetFuturesTicker> priceResBitgF =
                        await bitgetClient.FuturesApiV2.ExchangeData.GetTickerAsync(ExchangeUtils.GetBitgetProductType(inst), inst.Symbol);
                    if (!priceResBitgF.Success) break;
                    var ticker = priceResBitgF.Data;
                    HandleData(inst, ticker.LastPrice, ticker.Volume, ticker.ChangePercentage24H ?? 0);
                }

                break;
            // For this exchange and the three that follow, no REST price is fetched here. Pairs on
            // these exchanges get no update from this method.
            case Primitives.Enums.Trade.CommonExchangeType.Mexc:
                break;
            case Primitives.Enums.Trade.CommonExchangeType.HTX:
                break;
            case Primitives.Enums.Trade.CommonExchangeType.Blofin:
                break;
            case Primitives.Enums.Trade.CommonExchangeType.Aster:
                break;
            // Any other exchange type is ignored the same way.
            default:
                break;
        }
    }
}
