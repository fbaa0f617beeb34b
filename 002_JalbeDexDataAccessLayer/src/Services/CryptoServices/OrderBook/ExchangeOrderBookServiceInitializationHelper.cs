/*
 * Fills in leverage and trading fees on currency pairs by querying exchange REST clients that use
 * the active API key. The constructor subscribes to ActiveApiKeyChanged. On each change, the
 * handler rebuilds that exchange's client for the key's environment. It then either forgets what
 * was filled in for that exchange or refills every pair the OrderBookFactory reports as opened.
 * PopulateCurrencyPair can also be called on its own. Two sets record the pairs already filled, so
 * each pair is queried once until its exchange's key is deactivated. Only Kucoin futures leverage,
 * Kucoin spot fees and Mexc futures leverage are actually fetched.
 */
using Bybit.Net.Interfaces.Clients;
using CryptoExchange.Net.Objects;
using GateIo.Net.Interfaces.Clients;
using Kucoin.Net.Interfaces.Clients;
using Kucoin.Net.Objects.Models.Spot;
using Microsoft.Extensions.Logging;
using Mexc.Net.Interfaces.Clients;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;

public class ExchangeOrderBookServiceInitializationHelper
{
    private readonly ConnectionsConfigurationService _connectionsConfigurationService;
    private readonly OrderBookFactory _orderBookFactory;
    private readonly ExchangeInfoService _exchangeInfoService;
    private readonly ECC _ecc;
    private readonly IHandlingNotificationManager _handlingNotificationManager;
    private readonly ILogger<ExchangeOrderBookServiceInitializationHelper> _logger;
    /// <summary>
    /// Swapped by OnActiveApiKeyChanged, so later calls use the client built for the newest key and
    /// environment.
    /// </summary>
    private IKucoinRestClient _kucoinRest;
    private IBybitRestClient _bybitRest;
    private IGateIoRestClient _gateIoRest;
    /// <summary>
    /// Only these exchange types are handled by the key-change handler; events for any other type
    /// are ignored.
    /// </summary>
    private readonly IReadOnlySet<CommonExchangeType> _commonExchangeTypes = new HashSet<CommonExchangeType>()
    {
        CommonExchangeType.Bybit, CommonExchangeType.Kucoin, CommonExchangeType.Gate, CommonExchangeType.Mexc
    };
    /// <summary>
    /// Pairs whose fees were fetched successfully; lookups depend on CurrencyPair's own equality.
    /// </summary>
    private readonly HashSet<CurrencyPair> _populatedFees = [];
    /// <summary>
    /// Pairs whose leverage was fetched successfully, shared by the Kucoin and Mexc paths.
    /// </summary>
    private readonly HashSet<CurrencyPair> _populatedLeverages = [];

    public ExchangeOrderBookServiceInitializationHelper(
        ConnectionsConfigurationService connectionsConfigurationService,
        OrderBookFactory orderBookFactory,
        ExchangeInfoService exchangeInfoService,
        ECC ecc,
        IHandlingNotificationManager handlingNotificationManager,
        ILogger<ExchangeOrderBookServiceInitializationHelper> logger)
    {
        _connectionsConfigurationService = connectionsConfigurationService;
        _orderBookFactory = orderBookFactory;
        _exchangeInfoService = exchangeInfoService;
        _ecc = ecc;
        _bybitRest = ecc.Bybit(ExchangeClientVariant.ApiKey).Rest;
        _kucoinRest = ecc.Kucoin(ExchangeClientVariant.ApiKey).Rest;
        _gateIoRest = ecc.Gate(ExchangeClientVariant.ApiKey).Rest;
        _handlingNotificationManager = handlingNotificationManager;
        _logger = logger;
        // Subscribing here means every helper instance refreshes clients for the rest of its
        // lifetime.
        _connectionsConfigurationService.ActiveApiKeyChanged += OnActiveApiKeyChanged;
    }

    private async Task OnActiveApiKeyChanged(ActiveApiKeyChangedParams ep)
    {
        var (exchangeType, apiKeyConfigurationModel) = ep;

        if (!_commonExchangeTypes.Contains(exchangeType))
            return;

        // The client is rebuilt before the IsActive check, so a deactivated key still replaces the
        // stored client.
        switch (exchangeType)
        {
            case CommonExchangeType.Kucoin:
                var (kucoinRest, _) = _ecc.Kucoin(ExchangeClientVariant.ApiKey, environment: apiKeyConfigurationModel.Environment);
                _kucoinRest = kucoinRest;
                break;
            case CommonExchangeType.Bybit:
                var (bybitRest, _) = _ecc.Bybit(ExchangeClientVariant.ApiKey, environment: apiKeyConfigurationModel.Environment);
                _bybitRest = bybitRest;
                break;
            case CommonExchangeType.Gate:
                var (gateRest, _) = _ecc.Gate(ExchangeClientVariant.ApiKey, environment: apiKeyConfigurationModel.Environment);
                _gateIoRest = gateRest;
                break;
            case CommonExchangeType.Mexc:
                var (mexcRest, _) = _ecc.Mexc(ExchangeClientVariant.ApiKey, environment: apiKeyConfigurationModel.Environment);
                _mexcRest = mexcRest;
                break;
        }

        // Dropping the exchange's records makes a later reactivation fetch fees and leverage again
        // instead of keeping values from the old key.
        if (!apiKeyConfigurationModel.IsActive)
        {
            _populatedFees.RemoveWhere(x => x.ExchangeType == exchangeType);
            _populatedLeverages.RemoveWhere(x => x.ExchangeType == exchangeType);
            return;
        }

        // Pairs are filled one at a time, each awaited before the next.
        await PopulateCurrencyPairs(_orderBookFactory.GetOpenedCurrencyPairs(exchangeType));
    }

    private async Task PopulateCurrencyPairs(IReadOnlySet<CurrencyPair> currencyPairs)
    {
        foreach (var currencyPair in currencyPairs)
        {
            await PopulateCurrencyPair(currencyPair);
        }
    }

    /// <summary>
    /// Assigned only in OnActiveApiKeyChanged, unlike the other three clients, which are also set
    /// in the constructor.
    /// </summary>
    private IMexcRestClient? _mexcRest;

    public async Task PopulateCurrencyPair(CurrencyPair currencyPair)
    {
        // Without an active key for the pair's exchange nothing is fetched and nothing is
        // recorded, so a later call can still fill the pair.
        if (!_connectionsConfigurationService.GetActiveApiKeyByExchangeType(currencyPair.ExchangeType).IsNotNull())
            return;

        if (currencyPair is { ExchangeType: CommonExchangeType.Bybit, MarketType: MarketType.Futures })
        {
        }
        else if (currencyPair is { ExchangeType: CommonExchangeType.Kucoin })
        {
            // Leverage is only fetched for futures pairs, and fees only for spot pairs, so a
            // Kucoin pair gets at most one request per call.
            if (!_populatedLeverages.Contains(currencyPair) && currencyPair.MarketType == MarketType.Futures)
            {
                var leverage =
                    await _kucoinRest.FuturesApi.Account.GetCrossMarginLeverageAsync(currencyPair.Symbol);

                // On failure the pair is not recorded, so the next call for it retries the
                // request.
                if (!leverage.Success)
                {
                    _handlingNotificationManager.ShowNotification(Texts.KucoinLeveregeError, 
                        Texts.KucoinLeveregeErrorMessage, NotificationType.Error);
                    _logger.LogError(Texts.KucoinLeveregeErrorMessageLogger, leverage.Error?.Message);
                }
                else
                {
                    // The cast to int drops any fractional part of the returned leverage.
                    currencyPair.Leverage = (int)leverage.Data.Leverage;
                    _populatedLeverages.Add(currencyPair);
                }
            }

            if (!_populatedFees.Contains(currencyPair) && currencyPair.MarketType == MarketType.Spot)
            {
                var symbolFees = await _kucoinRest.SpotApi.Account.GetSymbolTradingFeesAsync(currencyPair.Symbol);

                if (!symbolFees.Success)
                {
                    _handlingNotificationManager.ShowNotification(Texts.KucoinLeveregeError, 
                        Texts.KucoinSymbolErrorMessage, NotificationType.Error);
                    _logger.LogError(Texts.KucoinSymbolErrorMessageLogger, symbolFees.Error?.Message);
                }
                else
                {
                    // When the exchange returns no fee record, both rates fall back to zero. The
                    // pair is still recorded, as it is when Fee is null and nothing is updated.
                    var fees = symbolFees.Data.FirstOrDefault();
                    currencyPair.Fee?.UpdateFees(fees?.TakerFeeRate ?? decimal.Zero, fees?.MakerFeeRate ?? decimal.Zero);
                    _populatedFees.Add(currencyPair);
                }
            }
        }
        else if (currencyPair is
                 {
                     ExchangeType: CommonExchangeType.Gate,
                     MarketType: MarketType.Futures
                 })
        {
        }
        else if (currencyPair is
                 {
                     ExchangeType: CommonExchangeType.Mexc,
                     MarketType: MarketType.Futures
                 } &&
                 !_populatedLeverages.Contains(currencyPair))
        {
            // The Mexc branch is only entered for futures pairs that are not yet recorded.
            var leverage =
                await _mexcRest!.FuturesApi.Account.GetLeverageAsync(currencyPair.Symbol);

            if (!leverage.Success)
            {
                _handlingNotificationManager.ShowNotification(Texts.MexcLeveregeError, 
                    Texts.MexcLeveregeErrorMessage, NotificationType.Error);
                _logger.LogError(Texts.MexcLeveregeErrorMessageLogger, leverage.Error?.Message);
            }
            else
            {
                // An empty result keeps the pair's existing leverage but still marks it as
                // populated.
                currencyPair.Leverage = leverage.Data.FirstOrDefault()?.Leverage ?? currencyPair.Leverage;
                _populatedLeverages.Add(currencyPair);
            }
        }
    }
}
