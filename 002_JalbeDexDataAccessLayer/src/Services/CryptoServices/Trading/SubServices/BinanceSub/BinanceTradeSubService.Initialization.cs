using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Binance.Net.Clients;
using Binance.Net.Enums;
using Binance.Net.Interfaces.Clients;
using Binance.Net.Objects.Models.Spot;
using Binance.Net.Objects.Models.Spot.UserStream;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Subscription.Common;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Primitives.Services.CryptoServices.Provider;
using JalbeDex.ApplicationCore.Primitives.Services.CryptoServices.Provider.Exchange;
using JalbeDex.ApplicationCore.Primitives.Services.CryptoServices.Trading.SubServices.BinanceSub;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BinanceSub;

public sealed partial class BinanceTradeSubService : TradeSubServiceBase
{
    /// <summary>
    /// Asynchronously initializes exchange connections and populates account data and orders.
    /// </summary>
    /// <remarks>This method should be called before performing any exchange or account operations. It
    /// ensures that all required streams and account information are loaded for the trading environment.</remarks>
    /// <param name="token">The cancellation token to monitor for cancellation requests. Cancelling the token will attempt to stop the
    /// initialization process.</param>
    /// <returns>A task that represents the asynchronous initialization operation.</returns>
    public override async Task InitializeAsync(CancellationToken token)
    {
        // Any previous connection state is cleared first so a restart with a different key or
        // environment does not mix old clients, orders or leverage values with the new ones.
        await CleanAsync();

        var apiKey = ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(CommonExchangeType.Binance);
        // With no active key nothing is loaded and no clients are created; the method completes
        // without error.
        if (apiKey is not null)
        {
            (var binanceRestClient, var binanceSocketClient) = ECC.Binance(ExchangeClientVariant.ApiKey, apiKey.Environment);

            // The fields must be set before any fetch starts, because every fetch reads the
            // clients through a null-forgiving access.
            _binanceRestClient = binanceRestClient;
            _binanceSocketClient = binanceSocketClient;

            // All loads and the stream start run concurrently. If any of them throws, Task.WhenAll
            // rethrows after the others finish, so a partial set of account data may already be
            // cached.
            var spotTask = FetchSpotAccountInfoAsync(token);
            var futuresTask = FetchFuturesAccountInfiAsync(token);
            var futuresOrdersTask = FetchFuturesOpenOrders(token);
            var futuresLeverageTask = FetchFuturesSymbolConfiguration(token);
            var futuresMaxLeverageTask = FetchFuturesMaxLeverage(token);
            // Subscriptions start in the same batch, so live updates can arrive while the REST
            // snapshots are still being applied.
            var initStreamsTask = SubscriptionManager.StartSubscriptionsAsync(apiKey.Environment);

            await Task.WhenAll([
                spotTask,
                futuresTask,
                futuresOrdersTask,
                futuresLeverageTask,
                futuresMaxLeverageTask,
                initStreamsTask
                ]);
        }
    }

    /// <summary>
    /// Fetches and updates the spot account information and balances from the exchange.
    /// </summary>
    /// <remarks>This method retrieves the latest account information from the exchange's REST API and passes
    /// it on to be cached for use in trading operations.</remarks>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous fetch operation.</returns>
    /// <exception cref="ExchangeException">Thrown if the account information could not be retrieved from the exchange.</exception>
    private async Task FetchSpotAccountInfoAsync(CancellationToken cancellationToken)
    {
        var spotAccountInfo = await _binanceRestClient!.SpotApi.Account.GetAccountInfoAsync(ct: cancellationToken);
        ExchangeException.ThrowIfNotSuccess(spotAccountInfo);
        await CacheSpotAccountInfoAsync(spotAccountInfo.Data);
    }

    /// <summary>
    /// Fetches and updates the futures account information and balances from the exchange.
    /// </summary>
    /// <remarks>This method retrieves the latest futures account data and updates the internal cache for use
    /// in trading operations. It should be called whenever up-to-date futures account information is required, such
    /// as before placing or managing trades. The method does not perform any asset transfers or order placements.</remarks>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous fetch operation.</returns>
    /// <exception cref="ExchangeException">Thrown if the account information could not be retrieved from the exchange.</exception>
    private async Task FetchFuturesAccountInfiAsync(CancellationToken cancellationToken)
    {
        var futuresAccountInfo = await _binanceRestClient!.UsdFuturesApi.Account.GetAccountInfoV3Async(ct: cancellationToken);
        ExchangeException.ThrowIfNotSuccess(futuresAccountInfo);
        await CacheFuturesAccountInfoAsync(futuresAccountInfo.Data);
    }

    /// <summary>
    /// Retrieves all open futures orders from the exchange and updates the local order collection.
    /// </summary>
    /// <remarks>This method updates the internal Orders collection with the latest open conditional orders from
    /// the exchange. Previous orders in the collection are not cleared. The method should be called when a refresh
    /// of the open futures orders is needed.</remarks>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous fetch operation.</returns>
    /// <exception cref="ExchangeException">Thrown if the open orders could not be retrieved from the exchange.</exception>
    private async Task FetchFuturesOpenOrders(CancellationToken cancellationToken)
    {
        var exchangeInfo = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Binance);

        // The cancellation token is not passed here, so cancelling initialization does not abort
        // this request.
        var futuresOrderUpdateCollectionResult = await _binanceRestClient!.UsdFuturesApi.Trading.GetOpenConditionalOrdersAsync();

        ExchangeException.ThrowIfNotSuccess(futuresOrderUpdateCollectionResult);

        // Orders are grouped by currency pair; orders whose pair cannot be resolved all share
        // whatever key GetCurrencyPair returns for them. A null key would make ToDictionary throw.
        var dict = futuresOrderUpdateCollectionResult.Data
            .GroupBy(o => GetCurrencyPair(o, exchangeInfo))
            .ToDictionary(g => g.Key, g => new EnhancedObservableCollection<Order>(g));

        foreach (var kvp in dict)
        {
            // Orders are appended, not replaced; earlier entries are only removed by the clean-up
            // at the start of initialization.
            Orders.AddRange(kvp.Value);
        }
    }

    /// <summary>
    /// Fetches and applies the current futures symbol configurations and leverage settings from the exchange.
    /// </summary>
    /// <remarks>This method retrieves the latest symbol configuration data from the exchange and updates the
    /// leverage property for each matching currency pair. It should be called after establishing a connection to the
    /// exchange to ensure that leverage information is up to date. If a symbol or currency pair is not found locally,
    /// that entry is skipped.</remarks>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    /// <exception cref="ExchangeException">Thrown if the exchange returns an unsuccessful response when retrieving symbol configuration data.</exception>
    private async Task FetchFuturesSymbolConfiguration(CancellationToken cancellationToken)
    {
        // This request also ignores the cancellation token.
        var symbolLeverageResult = await _binanceRestClient!.UsdFuturesApi.Account.GetSymbolConfigurationAsync();

        ExchangeException.ThrowIfNotSuccess(symbolLeverageResult);

        foreach (var symbol in symbolLeverageResult.Data)
        {
            var pair = ExchangeInfoService.GetCurrencyPair(symbol.Symbol, CommonExchangeType.Binance, MarketType.CryptoFutures);
            // Symbols unknown to the local exchange info are skipped silently.
            if (pair != null)
                pair.Leverage = (int)symbol.Leverage;
        }
    }

    /// <summary>
    /// Fetches and updates the maximum leverage values for futures symbols from the exchange.
    /// </summary>
    /// <remarks>This method retrieves leverage bracket information from the exchange and updates the maximum
    /// leverage property for each corresponding currency pair. It should be called after establishing a connection to
    /// the exchange to ensure that the application has up-to-date leverage information for trading operations.</remarks>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    private async Task FetchFuturesMaxLeverage(CancellationToken cancellationToken)
    {
        var bracketResult = await _binanceRestClient!.UsdFuturesApi.Account.GetBracketsAsync();
        // A failed or empty bracket response is not fatal, unlike the other fetches: MaxLeverage
        // keeps whatever value it had and initialization continues.
        if (!bracketResult.Success || bracketResult.Data == null)
            return;

        foreach (var symbol in bracketResult.Data)
        {
            var pair = ExchangeInfoService.GetCurrencyPair(symbol.Symbol, CommonExchangeType.Binance, MarketType.CryptoFutures);
            if (pair == null || symbol.Brackets == null || symbol.Brackets.Length == 0)
                continue;

            // The exchange lists several notional brackets per symbol; the highest initial
            // leverage across them is the most the symbol allows, e.g. brackets of 125, 100 and 50
            // give 125.
            var max = symbol.Brackets.Max(b => b.InitialLeverage);
            // A non-positive maximum is ignored so a degenerate bracket list cannot overwrite an
            // existing MaxLeverage with zero.
            if (max > 0)
                pair.MaxLeverage = max;
        }
    }
}
