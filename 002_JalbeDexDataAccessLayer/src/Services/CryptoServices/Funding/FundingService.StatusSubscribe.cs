/*
 * Opens the per-symbol sockets that CreateSingleSymbolSubscriptionAsync dispatches to for Bybit,
 * OKX, KuCoin, Gate.io and Bitget. Each method registers the matching socket event handler. On
 * failure it logs the symbol and error and returns null, which the caller stores so a later
 * subscribe can retry. On success it returns the subscription that UnsubscribeGenericFundingAsync
 * later closes.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;

using System.Threading.Tasks;
using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;

public sealed partial class FundingService
{
    private async Task<UpdateSubscription?> HandleBybitSubscriptionAsync(CurrencyPair currencyPair)
    {
        // Bybit V5 linear ticker stream; HandleBybitTickerUpdate resolves the pair from the
        // payload symbol.
        var callResult = await _bybitSocketClient.V5LinearApi.SubscribeToTickerUpdatesAsync(
            currencyPair.Symbol,
            HandleBybitTickerUpdate).ConfigureAwait(false);
        if (!callResult.Success)
        {
            _logger.LogWarning("Bybit 티커 스트림 구독 실패 | {Symbol} | {Error}", currencyPair.Symbol, callResult.Error?.Message);
            return null;
        }

        return callResult.Data;
    }

    /// <summary>OKX `mark-price` 채널: 마크가격(펀딩레이트는 REST 유지).</summary>
    private async Task<UpdateSubscription?> HandleOkxSubscriptionAsync(CurrencyPair currencyPair)
    {
        // Only mark prices arrive on this channel; OKX funding rates still come from the REST
        // loop.
        var callResult = await _okxSocketClient.UnifiedApi.ExchangeData.SubscribeToMarkPriceUpdatesAsync(
            currencyPair.Symbol,
            HandleOkxMarkPriceUpdate).ConfigureAwait(false);
        if (!callResult.Success)
        {
            _logger.LogWarning("OKX 마크가격 스트림 구독 실패 | {Symbol} | {Error}", currencyPair.Symbol, callResult.Error?.Message);
            return null;
        }

        return callResult.Data;
    }

    private async Task<UpdateSubscription?> HandleKucoinSubscriptionAsync(CurrencyPair currencyPair)
    {
        // The lambda captures currencyPair so the handler needs no symbol lookup; the second
        // callback ignores its updates.
        var callResult = await _kucoinSocketClient.FuturesApi.SubscribeToSymbolUpdatesAsync(
            currencyPair.Symbol,
            update => HandleKucoinMarkIndexUpdate(currencyPair, update),
            _ => { }).ConfigureAwait(false);
        if (!callResult.Success)
        {
            _logger.LogWarning("KuCoin 마크/인덱스 스트림 구독 실패 | {Symbol} | {Error}", currencyPair.Symbol, callResult.Error?.Message);
            return null;
        }

        return callResult.Data;
    }

    private async Task<UpdateSubscription?> HandleGateIoSubscriptionAsync(CurrencyPair currencyPair)
    {
        // Gate's stream takes the pair's quote asset as its first argument, along with the
        // contract symbol.
        var callResult = await _gateIoSocketClient.PerpetualFuturesApi.SubscribeToTickerUpdatesAsync(
            currencyPair.QuoteAsset,
            currencyPair.Symbol,
            HandleGateIoTickerUpdate).ConfigureAwait(false);
        if (!callResult.Success)
        {
            _logger.LogWarning("Gate.io 티커 스트림 구독 실패 | {Symbol} | {Error}", currencyPair.Symbol, callResult.Error?.Message);
            return null;
        }

        return callResult.Data;
    }

    private async Task<UpdateSubscription?> HandleBitgetSubscriptionAsync(CurrencyPair currencyPair)
    {
        // The Bitget product type is derived from the pair by ExchangeUtils.GetBitgetProductType.
        var callResult = await _bitgetSocketClient.FuturesApiV2.SubscribeToTickerUpdatesAsync(
            ExchangeUtils.GetBitgetProductType(currencyPair),
            currencyPair.Symbol,
            HandleBitgetTickerUpdate).ConfigureAwait(false);
        if (!callResult.Success)
        {
            _logger.LogWarning("Bitget 티커 스트림 구독 실패 | {Symbol} | {Error}", currencyPair.Symbol, callResult.Error?.Message);
            return null;
        }

        return callResult.Data;
    }
}
