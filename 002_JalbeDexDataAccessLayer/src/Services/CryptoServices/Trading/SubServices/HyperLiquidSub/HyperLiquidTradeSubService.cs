/*
 * Connects one trading account to the HyperLiquid exchange and runs its trading operations through
 * the HyperLiquid.Net REST clients. InitializeService must run before anything else. It creates
 * the clients, resolves the wallet address that every account query uses, starts subscriptions,
 * and then loads open orders, futures account data and spot balances in parallel into the Orders,
 * Positions and Assets collections inherited from the base class. The order methods pick the spot
 * or futures trading client from the pair's market type and round prices through ExchangeUtils.
 * Market-style orders are sent with a limit price padded 8% beyond the reference price. Results
 * are reported through the notification manager and recorded through the shared operations helper.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using CryptoExchange.Net.Objects;

using HyperLiquid.Net;
using HyperLiquid.Net.Clients;
using HyperLiquid.Net.Enums;
using HyperLiquid.Net.Interfaces.Clients;
using HyperLiquid.Net.Interfaces.Clients.BaseApi;
using HyperLiquid.Net.Objects.Models;

using Microsoft.Extensions.Logging;

using JalbeDex.ApplicationCore.Constants;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.HyperLiquidSub;

/// <summary>
/// All dependencies are passed straight to TradeSubServiceBase; this class keeps only the
/// HyperLiquid clients and wallet address as its own mutable state.
/// </summary>
public sealed class HyperLiquidTradeSubService(
    HyperLiquidSubscriptionManager subscriptionManager,
    TradingInformationContainer tradingInformationContainer,
    ECC ecc,
    ExchangeInfoService exchangeInfoService,
    SpotPositionsService spotPositionsService,
    PriceUpdater priceUpdater,
    ExchangeWarmUpService exchangeWarmUpService,
    ConnectionsConfigurationService connectionsConfigurationService,
    TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
    IHandlingNotificationManager notificationManager,
    ILogger<HyperLiquidTradeSubService> logger)
    : TradeSubServiceBase(subscriptionManager, tradingInformationContainer, ecc, exchangeInfoService,
        spotPositionsService, priceUpdater, exchangeWarmUpService, connectionsConfigurationService,
        tradeSubServiceOperationsHelper, notificationManager, logger)
{
    private const decimal FEE = 0.08M;

    /// <summary>
    /// Static, so every instance and every reinitialisation reuses one HttpClient; it is used only
    /// for the wallet-address lookup request.
    /// </summary>
    private static readonly HttpClient _httpClient = new();

    private readonly ExchangeEnvironment _specialEnvironment;

    /// <summary>
    /// Both clients are assigned only in InitializeService after an active API key is found; until
    /// then they are null, and any update, cancel or place method dereferences them.
    /// </summary>
    private IHyperLiquidRestClient _restClient = null!;
    private IHyperLiquidSocketClient _socketClient = null!;

    /// <summary>
    /// Passed as the user argument to every balance, account and open-order query; it holds the API
    /// key itself whenever the address lookup falls back.
    /// </summary>
    private string _walletAddress = null!;

    protected override CommonExchangeType ExchangeType => CommonExchangeType.HyperLiquid;
    protected override ExchangeEnvironment SpecialEnvironment => _specialEnvironment;

    /// <inheritdoc/>
    protected override async Task InitializeService(CancellationToken ct)
    {
        // Cleanup runs before the key check, so it happens even when the method then returns early
        // for lack of a key.
        await CleanAsync();

        JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey.ApiKeyConfigurationModel?
            activeApiKeyConfiguration = ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(
                CommonExchangeType.HyperLiquid);
        // With no active HyperLiquid key the method ends here: no clients are created, no
        // subscriptions start and no data is loaded.
        if (activeApiKeyConfiguration is null) return;

        (IHyperLiquidRestClient restClient, IHyperLiquidSocketClient socketClient) =
            ECC.HyperLiquid(ExchangeClientVariant.ApiKey, activeApiKeyConfiguration.Environment);

        _restClient = restClient;
        _socketClient = socketClient;

        // The address is resolved before subscriptions start because SetAdditionalInformation
        // hands it to the subscription manager.
        _walletAddress = await GetWalletAddressAsync(
            activeApiKeyConfiguration.Key,
            activeApiKeyConfiguration.Environment,
            ct);

        SubscriptionManager.SetAdditionalInformation(_walletAddress);
        await SubscriptionManager.StartSubscriptionsAsync(activeApiKeyConfiguration.Environment);

        // The three loads run concurrently. Spot balances and the futures account both write to
        // Assets, but under different account-type keys. If any load throws, WhenAll faults and
        // the exception leaves InitializeService after the other loads have finished.
        await Task.WhenAll(
            UpdateOpenOrdersAsync(ct),
            UpdateFuturesAccountAsync(ct),
            UpdateSpotBalancesAsync(ct));
    }

    /// <summary>
    /// Получает адрес кошелька по ключу API.
    /// </summary>
    private async Task<string> GetWalletAddressAsync(
        string key,
        ExchangeEnvironment environment,
        CancellationToken ct)
    {
        // Every failure path returns the key unchanged, so the caller always receives a usable
        // string. The catch below also takes in cancellation through ct and JSON errors.
        try
        {
            // The environment is cast to its string name and looked up in the library's list of
            // known environments; an unknown name falls back to the key.
            HyperLiquidEnvironment? hyperLiquidEnvironment = HyperLiquidEnvironment.GetEnvironmentByName(
                (string)environment);
            if (hyperLiquidEnvironment is null)
            {
                Logger.LogWarning(GlobalConstants.vk.겔겙, environment.DisplayName);
                return key;
            }

            // Trimming a trailing slash from the base address keeps a single separator when the
            // constant path suffix is appended.
            string url = hyperLiquidEnvironment.RestClientAddress.TrimEnd('/')
                + GlobalConstants.vk.겔겫;
            // Serialised through UserRoleRequest, so the body carries the fixed type value plus
            // the key as the user field.
            var payload = new UserRoleRequest
            {
                User = key
            };

            using StringContent content = new(JsonSerializer.Serialize(payload), Encoding.UTF8);
            // Replaces the content type that StringContent sets by default with the constant
            // header value.
            content.Headers.ContentType = new(GlobalConstants.vk.걝겳);

            using HttpResponseMessage response = await _httpClient.PostAsync(url, content, ct)
                .ConfigureAwait(false);

            // A non-success HTTP status is logged with its numeric code and the key is returned.
            if (!response.IsSuccessStatusCode)
            {
                Logger.LogWarning(GlobalConstants.vk.겔겗, (int)response.StatusCode);
                return key;
            }

            string responseText = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            using JsonDocument document = JsonDocument.Parse(responseText);
            JsonElement root = document.RootElement;

            // TryGetProperty throws if the root is not a JSON object; that exception lands in the
            // catch and also yields the key.
            if (!root.TryGetProperty(GlobalConstants.vk.겔걀, out JsonElement statusElement))
                return key;
            string? status = statusElement.GetString();

            // The status is compared case-insensitively; any other value, including a null status,
            // is logged and falls back.
            if (!string.Equals(status, GlobalConstants.vk.겔건, StringComparison.OrdinalIgnoreCase))
            {
                Logger.LogInformation(GlobalConstants.vk.겔걑, status);
                return key;
            }

            // The address sits one level down, inside a nested property; a missing level at either
            // step returns the key without logging.
            if (!root.TryGetProperty(GlobalConstants.vk.걌걈, out JsonElement responseElement))
                return key;

            if (!responseElement.TryGetProperty(GlobalConstants.vk.겒걭, out JsonElement userElement))
                return key;

            string? walletAddress = userElement.GetString();
            // A null, empty or whitespace-only address is treated as missing.
            if (string.IsNullOrWhiteSpace(walletAddress))
            {
                Logger.LogWarning(GlobalConstants.vk.겔걆);
                return key;
            }

            Logger.LogInformation(GlobalConstants.vk.겔걪, walletAddress, key);

            return walletAddress;
        }
        catch (Exception ex)
        {
            // Any exception here (network failure, invalid JSON, cancellation) is logged with the
            // key and the key is returned instead of propagating.
            Logger.LogWarning(ex, GlobalConstants.vk.겔겎, key);
            return key;
        }
    }

    /// <summary>
    /// Обновление остатков на аккаунте.
    /// </summary>
    private async Task UpdateSpotBalancesAsync(CancellationToken ct)
    {
        Logger.LogInformation(GlobalConstants.vk.겔겧, _walletAddress);
        CryptoExchange.Net.Objects.WebCallResult<HyperLiquidBalance[]> response =
            await _restClient.SpotApi.Account.GetBalancesAsync(_walletAddress, ct);

        // The error is logged first so its text is recorded before ThrowIfNotSuccess raises.
        if (!response.Success)
            Logger.LogWarning(GlobalConstants.vk.겔걼, response.Error?.ToString());

        ExchangeException.ThrowIfNotSuccess(response);

        // Logs the balance count and at most the first five balances, each formatted as asset,
        // total and hold.
        Logger.LogInformation(
            GlobalConstants.vk.겔겷,
            response.Data?.Length ?? 0,
            response.Data is null
                ? GlobalConstants.vk.걚걃
                : string.Join(GlobalConstants.vk.걯겏, response.Data.Take(5)
                    .Select(b => $"{b.Asset}{GlobalConstants.vk.겔걲}{b.Total}{GlobalConstants.vk.겔걏}{b.Hold}")));

        foreach (HyperLiquidBalance balance in response.Data)
        {
            // Two assets named by constants are always kept, even with a zero total; any other
            // asset is kept only when its total is non-zero.
            if (!(Str.Equals(balance.Asset, GlobalConstants.vk.걚걳)
                  || Str.Equals(balance.Asset, GlobalConstants.vk.걚겷)
                  || balance.Total != 0M))
                continue;

            var key = new AssetKey
                (CommonExchangeType.HyperLiquid, CommonAccountType.Spot, balance.Asset);

            decimal walletBalance = balance.Total;
            // Available balance is total minus hold, clamped at zero: total 10 with hold 3 gives
            // 7, while total 10 with hold 12 gives 0.
            decimal availableBalance = Math.Max(walletBalance - balance.Hold, 0);
            // A new entry starts with zero unrealised PnL. An existing entry is updated in place,
            // so its UnrealizedPnl and other fields are left as they were.
            Assets.AddOrUpdate(key,
                assetKey => new()
                {
                    ExchangeType = CommonExchangeType.HyperLiquid,
                    AccountType = assetKey.AccountType,
                    AssetName = assetKey.AssetName,
                    WalletBalance = walletBalance,
                    AvailableBalance = availableBalance,
                    UnrealizedPnl = 0M,
                },
                (_, exists) =>
                {
                    exists.WalletBalance = walletBalance;
                    exists.AvailableBalance = availableBalance;
                    return exists;
                });
        }
    }

    /// <summary>
    /// Обновление фьючерсного аккаунта и позиций.
    /// </summary>
    private async Task UpdateFuturesAccountAsync(CancellationToken ct)
    {
        Logger.LogInformation(GlobalConstants.vk.겔겯, _walletAddress);
        CryptoExchange.Net.Objects.WebCallResult<HyperLiquidFuturesAccount> response =
            await _restClient.FuturesApi.Account.GetAccountInfoAsync(_walletAddress, ct: ct);

        if (!response.Success)
            Logger.LogWarning(GlobalConstants.vk.겔걜,((object?)response.Error)?.ToString());

        ExchangeException.ThrowIfNotSuccess(response);

        HyperLiquidFuturesAccount account = response.Data;
        Logger.LogInformation(GlobalConstants.vk.겔거,
            account.MarginSummary?.AccountValue,
            account.MarginSummary?.TotalRawUsd,
            account.MarginSummary?.TotalMarginUsed,
            account.Withdrawable,
            account.Positions?.Count() ?? 0);

        // Wallet balance is the raw USD total, and unrealised PnL is account value minus that
        // total. For example, account value 1050 with raw total 1000 gives PnL 50. A missing
        // margin summary gives 0 for both.
        HyperLiquidMarginSummary? crossMarginSummary = account.MarginSummary;
        decimal walletBalance = crossMarginSummary?.TotalRawUsd ?? 0M;
        decimal unrealizedPnl = (crossMarginSummary?.AccountValue ?? 0M) - walletBalance;

        // The whole futures balance is stored under a single Futures-type key whose asset name is
        // the same constant used as an always-kept spot asset.
        var assetKey =
            new AssetKey(CommonExchangeType.HyperLiquid, CommonAccountType.Futures,
                GlobalConstants.vk.걚걳);

        // Unlike the spot update, an existing futures entry has all three figures replaced,
        // including UnrealizedPnl.
        Assets.AddOrUpdate(assetKey,
            key => new()
            {
                ExchangeType = CommonExchangeType.HyperLiquid,
                AccountType = key.AccountType,
                AssetName = key.AssetName,
                WalletBalance = walletBalance,
                AvailableBalance = account.Withdrawable,
                UnrealizedPnl = unrealizedPnl
            },
            (_, exists) =>
            {
                exists.WalletBalance = walletBalance;
                exists.AvailableBalance = account.Withdrawable;
                exists.UnrealizedPnl = unrealizedPnl;
                return exists;
            });

        // Futures pairs are listed once so each position can be matched by symbol without querying
        // the exchange info service again.
        var tradablePairs = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.HyperLiquid)
            .Where(static f => f.MarketType == MarketType.Futures).ToList();

        foreach (HyperLiquidPosition position in account.Positions)
        {
            var qty = position.Position.PositionQuantity ?? 0M;
            var entry = position.Position.AverageEntryPrice ?? 0M;
            // Positions with zero quantity or no entry price are skipped, because the null
            // fallbacks above turn missing values into 0.
            if (qty == 0 || entry == 0) continue;

            CurrencyPair? cp = tradablePairs.FirstOrDefault(f =>
                Str.Equals(f.Symbol, position.Position.Symbol));
            // Positions whose symbol has no matching futures pair are ignored.
            if (cp is null) continue;

            // The exchange-reported leverage is written onto the shared pair object before
            // conversion, so the pair carries it even when the position is later skipped as a
            // duplicate.
            if (position.Position.Leverage is not null)
                cp.Leverage = position.Position.Leverage.Value;

            Position converted = TradeMapper.ToCommon(cp, position);
            // A position already stored for the pair with the same entry price counts as a
            // duplicate and is not added again. Repeated refreshes therefore do not stack copies,
            // but they also do not update an existing entry's size.
            bool exists = Positions.LinqWithReadLock(cp, f => f.FirstOrDefault(p => p.EntryPrice == entry) is not null);
            if (exists)
                continue;

            Positions.AddItem(converted);
            // The returned task is not awaited, so the loop moves on without waiting for price
            // updates to start.
            PriceUpdater.BeginUpdatingAsync(cp);
        }
    }

    /// <summary>
    /// Обновление ордеров.
    /// </summary>
    private async Task UpdateOpenOrdersAsync(CancellationToken ct)
    {
        // Open orders are requested through the spot trading client, yet futures orders are also
        // handled below by their SymbolType.
        WebCallResult<HyperLiquidOpenOrder[]> response =
            await _restClient.SpotApi.Trading.GetOpenOrdersAsync(_walletAddress, ct: ct);

        ExchangeException.ThrowIfNotSuccess(response);

        HyperLiquidOpenOrder[] orders = response.Data;
        List<CurrencyPair> spotPairs = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.HyperLiquid)
            .Where(static f => f.MarketType == MarketType.Spot).ToList();
        List<CurrencyPair> futuresPairs = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.HyperLiquid)
            .Where(static f => f.MarketType == MarketType.Futures).ToList();

        var converted = new List<(CurrencyPair Cp, HyperLiquidOpenOrder Im)>();
        foreach (HyperLiquidOpenOrder item in orders)
        {
            // The pair list is chosen by the order's symbol type; orders whose symbol matches no
            // known pair are dropped.
            CurrencyPair? cp = (item.SymbolType == SymbolType.Spot ? spotPairs : futuresPairs)
                .FirstOrDefault(f => Str.Equals(f.Symbol, item.Symbol));
            if (cp is not null) converted.Add((cp, item));
        }

        // Orders are grouped per pair and mapped to common orders; each group is then appended to
        // Orders in turn.
        var dictionary = converted.GroupBy(static g => g.Cp)
            .ToDictionary(static g => g.Key, static g => new EnhancedObservableCollection<Order>
                (g.Select(static x => TradeMapper.ToCommon(x.Cp, x.Im))));

        foreach (KeyValuePair<CurrencyPair, EnhancedObservableCollection<Order>> kvp in dictionary)
            Orders.AddRange(kvp.Value);
    }

    /// <summary>
    /// Only Spot goes to the spot client; every other market type is routed to the futures client.
    /// </summary>
    private IHyperLiquidRestClientTrading GetTradingClient(CurrencyPair currencyPair)
    {
        if (currencyPair.MarketType == MarketType.Spot)
            return _restClient.SpotApi.Trading;

        return _restClient.FuturesApi.Trading;
    }

    /// <summary>
    /// Passes the pair's lot precision and a spot flag to the HyperLiquid-specific rounding, which
    /// is used for both limit and trigger prices.
    /// </summary>
    private static decimal RoundPrice(CurrencyPair currencyPair, decimal price)
        => ExchangeUtils.RoundHyperLiquidPrice(price, currencyPair.LotQuantityPrecision,
            currencyPair.MarketType == MarketType.Spot);

    private async Task CancelSingleOrder(Order order)
    {
        CurrencyPair currencyPair = order.CurrencyPair;
        // Exchange order ids must parse as long; a non-numeric id produces an error notification
        // and no request is sent.
        if (!long.TryParse(order.Id, out long orderId))
        {
            NotificationManager.ShowNotification(GlobalConstants.vk.겔겳, GlobalConstants.vk.겔겣 + order.Id,
                NotificationType.Error);
            return;
        }

        // The cancel result is passed to the helper with the order and its pair, so local state
        // follows the exchange response.
        WebCallResult response = await GetTradingClient(currencyPair).CancelOrderAsync(currencyPair.Symbol, orderId);
        TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, currencyPair, response);
    }

    /// <inheritdoc/>
    public override async Task CancelOrders(
        CurrencyPair currencyPair,
        List<Order> orders)
    {
        // An empty list returns immediately without a request.
        if (orders.Count is 0) return;

        var orderIds = new List<HyperLiquidCancelRequest>();
        // Orders with non-numeric ids are left out of the batch, but the full list is still passed
        // to the helper below.
        foreach (Order order in orders)
            if (long.TryParse(order.Id, out long id))
                orderIds.Add(new(currencyPair.Symbol, id));

        // If no id parsed, no request is sent.
        if (orderIds.Count is 0) return;

        // All parsed ids for the pair go to the exchange in one batch cancel request.
        WebCallResult<CallResult[]> response = await GetTradingClient(currencyPair).CancelOrdersAsync(orderIds);
        TradeSubServiceOperationsHelper.TryRemoveOrdersIfSuccess(orders, currencyPair, response);
    }

    /// <summary>
    /// Cancels every locally stored order for the pair.
    /// </summary>
    public override async Task CancelOrders(CurrencyPair currencyPair)
        => await CancelOrders(currencyPair, Orders.GetItems(currencyPair));

    /// <inheritdoc/>
    public override async Task CancelAllOrders()
    {
        // Only HyperLiquid orders are collected and grouped per pair. Each per-pair CancelOrders
        // call is started without being awaited, so the batches run concurrently and this method
        // returns before they complete.
        foreach (KeyValuePair<CurrencyPair, List<Order>> kvp in Orders
                     .GetItems(static o => o.CurrencyPair.ExchangeType is CommonExchangeType.HyperLiquid)
                     .GroupBy(static g => g.CurrencyPair)
                     .ToDictionary(static g => g.Key, static g => g.ToList()))
            CancelOrders(kvp.Key, kvp.Value);

        // Awaits an already completed task, so the method finishes as soon as the per-pair calls
        // have been started.
        await Task.CompletedTask;
    }

    public override async Task ClosePosition(CurrencyPair currencyPair)
    {
        Position? position = Positions.GetFirst(currencyPair);
        if (position is null)
        {
            NotificationManager.ShowNotification(GlobalConstants.vk.겔겜, GlobalConstants.vk.겔겔,
                NotificationType.Error);
            return;
        }

        // Closing sends the absolute size on the opposite side as a reduce-only market order. For
        // example, a long of 0.5 becomes a sell of 0.5.
        decimal orderQuantity = Math.Abs(position.Quantity);
        decimal marketPrice = GetClosingPrice(currencyPair, position);
        // A price of zero from GetClosingPrice means no usable reference was found; the user is
        // notified and no order is sent.
        if (marketPrice <= 0)
        {
            Logger.LogWarning(GlobalConstants.vk.겔걭, currencyPair.Symbol);
            NotificationManager.ShowNotification(GlobalConstants.vk.겔겜, GlobalConstants.vk.겔갼,
                NotificationType.Error);
            return;
        }

        await PlaceMarketOrder(
            currencyPair,
            orderQuantity,
            position.RealPositionSide is RealPositionSide.Long
                ? OrderSide.Sell
                : OrderSide.Buy,
            TradingUnitType.Lot,
            marketPrice,
            true);
    }

    public override async Task ReversePosition(CurrencyPair currencyPair)
    {
        Position? position = Positions.GetFirst(currencyPair);
        if (position is null)
        {
            NotificationManager.ShowNotification(GlobalConstants.vk.겔것, GlobalConstants.vk.겔겔,
                NotificationType.Error);
            return;
        }

        // Double the size flips the position without reduce-only: a long of 0.5 is sold as 1.0,
        // where 0.5 closes the long and 0.5 opens a short.
        decimal orderQuantity = Math.Abs(position.Quantity) * 2;
        decimal marketPrice = GetClosingPrice(currencyPair, position);
        if (marketPrice <= 0)
        {
            Logger.LogWarning(GlobalConstants.vk.겔겍, currencyPair.Symbol);
            NotificationManager.ShowNotification(GlobalConstants.vk.겔것, GlobalConstants.vk.겔갼,
                NotificationType.Error);
            return;
        }

        await PlaceMarketOrder(
            currencyPair,
            orderQuantity,
            position.RealPositionSide is RealPositionSide.Long
                ? OrderSide.Sell
                : OrderSide.Buy,
            TradingUnitType.Lot,
            marketPrice);
    }

    /// <summary>
    /// Falls back in order from the pair's market price to the position's market price to its entry
    /// price; 0 means none of them is positive.
    /// </summary>
    private static decimal GetClosingPrice(CurrencyPair cp, Position position)
    {
        if (cp.MarketPrice > 0M) return cp.MarketPrice;
        if (position.MarketPrice > 0M) return position.MarketPrice;
        if (position.EntryPrice > 0M) return position.EntryPrice;
        return 0M;
    }

    public override async Task ChangeLeverage(CurrencyPair currencyPair, int leverage)
    {
        // Leverage is only set for futures pairs; other pairs return silently.
        if (currencyPair.MarketType != MarketType.Futures) return;

        Position? existingPosition = Positions.GetFirst(currencyPair);
        // Keeps isolated margin only when the existing position uses it; with no position, or any
        // other margin type, cross margin is requested.
        MarginType marginType = existingPosition?.MarginType is CommonMarginType.Isolated
            ? MarginType.Isolated
            : MarginType.Cross;

        WebCallResult response = await _restClient.FuturesApi.Trading.SetLeverageAsync(
            currencyPair.Symbol,
            leverage,
            marginType);

        // On failure the error is shown and the pair's local leverage stays unchanged; it is
        // updated only after the exchange accepts the new value.
        if (!response.Success)
        {
            NotificationManager.ShowNotification(response.Error, null, NotificationType.Error);
            return;
        }

        currencyPair.Leverage = leverage;
    }

    public override async Task PlaceStopLossTakeProfit(
        CurrencyPair currencyPair,
        decimal targetPrice,
        decimal bestBidPrice,
        decimal bestAskPrice,
        bool shouldReopen)
    {
        Position? position = Positions.GetFirst(currencyPair);
        if (position is null)
        {
            NotificationManager.ShowNotification(GlobalConstants.vk.겔걝, GlobalConstants.vk.겔걌,
                NotificationType.Error);
            return;
        }

        // The target's side of the spread decides the order kind. Take with bid 100 and ask 101:
        // for a long, a target of 110 is a take profit, 95 is a stop loss, and 100.5 (inside the
        // spread) matches no case and only produces a warning. Shorts are mirrored.
        switch (position.RealPositionSide)
        {
            case RealPositionSide.Long when targetPrice > bestAskPrice:
            case RealPositionSide.Short when targetPrice < bestBidPrice:
                await PlaceProtectiveOrder(currencyPair, position, targetPrice, false, shouldReopen);
                return;
            case RealPositionSide.Long when targetPrice < bestBidPrice:
            case RealPositionSide.Short when targetPrice > bestAskPrice:
                await PlaceProtectiveOrder(currencyPair, position, targetPrice, true, shouldReopen);
                return;
            default:
                NotificationManager.ShowNotification(
                    GlobalConstants.vk.겔걝,
                    GlobalConstants.vk.겔겝,
                    NotificationType.Warning);
                break;
        }
    }

    private async Task PlaceProtectiveOrder(
        CurrencyPair currencyPair,
        Position position,
        decimal triggerPrice,
        bool isStopLoss,
        bool shouldReopen)
    {
        CommonOrderType orderType = isStopLoss
            ? CommonOrderType.StopLossMarket
            : CommonOrderType.TakeProfitMarket;

        // With shouldReopen, an existing protective order of the same type is cancelled first;
        // otherwise the new order is placed alongside it.
        Order? existingOrder = Orders.GetFirst(currencyPair,
            o => o.Type == orderType);
        if (shouldReopen && existingOrder is not null) await CancelSingleOrder(existingOrder);

        OrderSide close = position.RealPositionSide is RealPositionSide.Long
            ? OrderSide.Sell
            : OrderSide.Buy;

        // The quantity is floored to lot precision, so the reduce-only order never asks for more
        // than the position holds.
        decimal rawQuantity = ExchangeUtils.TryFloorToPrecision(Math.Abs(position.Quantity),
            currencyPair.LotQuantityPrecision);
        // The execution price is padded 8% against the trader as the worst acceptable fill once
        // triggered. For example, a trigger of 100 closing a long gives a sell price of 92, and
        // closing a short gives 108.
        decimal rawExecutionPrice
            = close is OrderSide.Buy ? triggerPrice * 1.08M : triggerPrice * 0.92M;
        decimal executionPrice = RoundPrice(currencyPair, rawExecutionPrice);

        WebCallResult<HyperLiquidOrderResult> response =
            await GetTradingClient(currencyPair).PlaceOrderAsync(
                currencyPair.Symbol,
                close,
                isStopLoss ? OrderType.StopMarket : OrderType.TakeProfitMarket,
                rawQuantity,
                executionPrice,
                timeInForce: TimeInForce.ImmediateOrCancel,
                reduceOnly: true,
                triggerPrice: RoundPrice(currencyPair, triggerPrice),
                tpSlType: isStopLoss ? TpSlType.StopLoss : TpSlType.TakeProfit);

        // Failures are logged with every order parameter before the user is notified.
        if (!response.Success)
            Logger.LogWarning(GlobalConstants.vk.겔걋, currencyPair.Symbol, close, isStopLoss, rawQuantity, executionPrice, triggerPrice, ((object?)response.Error)?.ToString());

        // A successful order is recorded with the trigger price rather than the padded execution
        // price, and it is marked reduce-only.
        if (!response.Success)
            NotificationManager.ShowNotification(response.Error, null, NotificationType.Error);
        else
            TradeSubServiceOperationsHelper.TryGetOrAddHyperLiquidPlacedOrder(
                response,
                currencyPair,
                isStopLoss
                    ? CommonOrderType.StopLossMarket
                    : CommonOrderType.TakeProfitMarket,
                (close is OrderSide.Buy) ? TradingOperationType.Buy : TradingOperationType.Sell,
                triggerPrice,
                rawQuantity, true);
    }

    public override async Task PlaceOrder(
        CurrencyPair currencyPair,
        TradingUnitType unitType,
        TradingOperationType operationType,
        decimal orderQuantity,
        decimal orderPrice,
        decimal marketPrice,
        bool? reduceOnly = null,
        bool forceMarketOrder = false)
    {
        OrderSide orderSide = operationType is TradingOperationType.Buy
            ? OrderSide.Buy
            : OrderSide.Sell;

        // A forced market order uses marketPrice as its reference; orderPrice is ignored on this
        // path.
        if (forceMarketOrder)
        {
            await PlaceMarketOrder(currencyPair, orderQuantity, orderSide, unitType, marketPrice, reduceOnly);
            return;
        }

        // Converts the requested quantity into lots according to its unit type and prices;
        // forceMarketOrder is always false by this point.
        decimal lotQuantity = ExchangeUtils.GetLotOrderQuantity(
            currencyPair,
            operationType,
            unitType,
            orderQuantity,
            orderPrice,
            marketPrice,
            forceMarketOrder);

        decimal executionPrice = RoundPrice(currencyPair, orderPrice);

        await PlaceLimitOrder(currencyPair, lotQuantity, executionPrice, orderSide, reduceOnly);
    }

    private async Task PlaceMarketOrder(
        CurrencyPair currencyPair,
        decimal orderQuantity,
        OrderSide orderSide,
        TradingUnitType unitType,
        decimal orderPrice,
        bool? reduceOnly = null)
    {
        // Also reached from ClosePosition and ReversePosition, where the quantity is already in
        // lots.
        TradingOperationType operationType = orderSide is OrderSide.Buy
            ? TradingOperationType.Buy
            : TradingOperationType.Sell;

        // The reference price fills both price arguments, so the lot conversion uses one price for
        // a market order.
        decimal lotQuantity = ExchangeUtils.GetLotOrderQuantity(
            currencyPair,
            operationType,
            unitType,
            orderQuantity,
            orderPrice,
            orderPrice,
            forceMarketOrder: true);
        // Market orders carry an 8% price cap: a buy at a reference of 2000 is sent at 2160, and a
        // sell at 1840, both before rounding.
        decimal rawExecutionPrice
            = orderSide is OrderSide.Buy ? orderPrice * 1.08M : orderPrice * 0.92M;
        decimal executionPrice = RoundPrice(currencyPair, rawExecutionPrice);

        // A rounded price of zero or below, for example from a zero reference price, is logged and
        // reported, and nothing is sent.
        if (executionPrice <= 0M)
        {
            Logger.LogWarning(GlobalConstants.vk.겔걳, currencyPair.Symbol, orderPrice, rawExecutionPrice, currencyPair.LotQuantityPrecision);
            NotificationManager.ShowNotification(GlobalConstants.vk.겔겶, GlobalConstants.vk.겔겱,
                NotificationType.Error);
            return;
        }

        WebCallResult<HyperLiquidOrderResult> response = await GetTradingClient(currencyPair).PlaceOrderAsync(
            currencyPair.Symbol,
            orderSide,
            OrderType.Market,
            lotQuantity,
            executionPrice,
            TimeInForce.ImmediateOrCancel,
            reduceOnly);

        if (!response.Success)
            Logger.LogWarning(GlobalConstants.vk.겔겈, currencyPair.Symbol, orderSide, lotQuantity, executionPrice, orderPrice, reduceOnly, ((object?)response.Error)?.ToString());

        // A successful order is recorded at the unpadded reference price and lot quantity, with a
        // null reduceOnly stored as false.
        if (!response.Success)
            NotificationManager.ShowNotification(response.Error, null, NotificationType.Error);
        else
            TradeSubServiceOperationsHelper.TryGetOrAddHyperLiquidPlacedOrder(
                response,
                currencyPair,
                CommonOrderType.Market,
                operationType,
                orderPrice,
                lotQuantity,
                reduceOnly.GetValueOrDefault());
    }

    /// <summary>
    /// Limit orders rest on the book as good-till-cancelled, at the price and quantity already
    /// rounded and converted by PlaceOrder.
    /// </summary>
    private async Task PlaceLimitOrder(
        CurrencyPair currencyPair,
        decimal orderQuantity,
        decimal orderPrice,
        OrderSide orderSide,
        bool? reduceOnly = null)
    {
        WebCallResult<HyperLiquidOrderResult> response = await GetTradingClient(currencyPair).PlaceOrderAsync(
            currencyPair.Symbol,
            orderSide,
            OrderType.Limit,
            orderQuantity,
            orderPrice,
            TimeInForce.GoodTillCanceled,
            reduceOnly);

        if (!response.Success)
            NotificationManager.ShowNotification(response.Error, null, NotificationType.Error);
        else
            TradeSubServiceOperationsHelper.TryGetOrAddHyperLiquidPlacedOrder(
                response,
                currencyPair,
                CommonOrderType.Limit,
                orderSide is OrderSide.Buy
                    ? TradingOperationType.Buy
                    : TradingOperationType.Sell,
                orderPrice,
                orderQuantity,
                reduceOnly.GetValueOrDefault());
    }

    public override async Task PlaceStopOrder(
        CurrencyPair currencyPair,
        TradingUnitType unitType,
        TradingOperationType operationType,
        decimal orderQuantity,
        decimal stopPrice,
        decimal marketPrice,
        bool isLimit,
        decimal percentRange)
    {
        OrderSide orderSide = operationType is TradingOperationType.Buy
            ? OrderSide.Buy
            : OrderSide.Sell;

        // Lot quantities pass through as they are; any other unit is divided by marketPrice and
        // rounded to lot precision, so 500 at 25 becomes 20. A zero marketPrice with a non-lot
        // unit throws DivideByZeroException. isStop below is true for a buy above the market or a
        // sell below it, which selects stop types; the other cases select take-profit types.
        decimal lotQuantity = unitType is TradingUnitType.Lot
            ? orderQuantity
            : Math.Round(orderQuantity / marketPrice, currencyPair.LotQuantityPrecision);

        // Stop.
        var isStop = operationType is TradingOperationType.Buy
            ? stopPrice > marketPrice
            : stopPrice < marketPrice;

        OrderType orderType;
        decimal executionPrice;
        if (isLimit)
        {
            // The limit price moves percentRange percent of the stop price away from the market.
            // For example, a stop of 105 above a market of 100 with 2% gives 105 + 2.1 = 107.1.
            decimal percentValue = stopPrice * percentRange / 100;
            executionPrice
                = stopPrice + (stopPrice > marketPrice ? percentValue : -percentValue);
            executionPrice = RoundPrice(currencyPair, executionPrice);
            orderType = isStop
                ? OrderType.StopLimit
                : OrderType.TakeProfitLimit;
        }
        else
        {
            // Without a limit, the order gets the same 8% side-based padding as market orders, for
            // example 0.92 × stop for a sell.
            decimal rawExecutionPrice
                = orderSide is OrderSide.Buy ? stopPrice * 1.08M : stopPrice * 0.92M;
            executionPrice = RoundPrice(currencyPair, rawExecutionPrice);
            orderType = isStop
                ? OrderType.StopMarket
                : OrderType.TakeProfitMarket;
        }

        // The TP/SL type follows isStop, so it matches the chosen order type.
        TpSlType tpSlType = isStop ? TpSlType.StopLoss : TpSlType.TakeProfit;
        // Limit variants are good-till-cancelled and market variants are immediate-or-cancel; no
        // reduce-only flag is sent here.
        WebCallResult<HyperLiquidOrderResult> response = await GetTradingClient(currencyPair).PlaceOrderAsync(
            currencyPair.Symbol,
            orderSide,
            orderType,
            lotQuantity,
            executionPrice,
            timeInForce: isLimit ? TimeInForce.GoodTillCanceled : TimeInForce.ImmediateOrCancel,
            triggerPrice: RoundPrice(currencyPair, stopPrice),
            tpSlType: tpSlType);

        if (!response.Success)
            Logger.LogWarning(GlobalConstants.vk.겔걥, currencyPair.Symbol, orderSide, orderType, lotQuantity, executionPrice, stopPrice, tpSlType, ((object?)response.Error)?.ToString());

        if (!response.Success)
            NotificationManager.ShowNotification(response.Error, null, NotificationType.Error);
        else
        {
            // Both limit variants map to StopLimit and both market variants to StopMarket, so the
            // stored order does not record take-profit. orderType can only hold one of those four
            // values here, so the Limit fallback is never taken.
            CommonOrderType type = orderType switch
            {
                OrderType.StopLimit or OrderType.TakeProfitLimit
                    => CommonOrderType.StopLimit,
                OrderType.StopMarket or OrderType.TakeProfitMarket
                    => CommonOrderType.StopMarket,
                _ => CommonOrderType.Limit,
            };
            
            // The order is recorded at the stop price rather than the execution price, and is
            // stored as not reduce-only.
            TradeSubServiceOperationsHelper.TryGetOrAddHyperLiquidPlacedOrder(
                response,
                currencyPair,
                type,
                operationType,
                stopPrice,
                lotQuantity, false);
        }
    }

    /// <summary>
    /// Request body for the wallet-address lookup, serialised with the JSON names type and user;
    /// the type value comes from a constant.
    /// </summary>
    private sealed class UserRoleRequest
    {
        [JsonPropertyName("type")]
        public string Type { get; set; } = GlobalConstants.vk.겔겵;

        [JsonPropertyName("user")]
        public string User { get; set; } = string.Empty;
    }
}
