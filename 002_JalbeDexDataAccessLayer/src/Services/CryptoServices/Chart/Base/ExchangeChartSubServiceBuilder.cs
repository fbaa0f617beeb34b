/*
 * Builds the per-exchange chart sub-service for a currency pair. Create picks the concrete class
 * from the pair's exchange type. It hands that class the matching REST and socket client pair from
 * the shared gateway registry, or the dedicated Lighter or Phemex market data client for those two
 * exchanges. It also passes the logger and, for some exchanges, the shared aggregate-trade client.
 * It then initializes the service with the pair and interval before returning it.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Phemex;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using Microsoft.Extensions.Logging;
using Aster.Net.Interfaces.Clients;
using Binance.Net.Interfaces.Clients;
using BingX.Net.Interfaces.Clients;
using BitMart.Net.Interfaces.Clients;
using Bitget.Net.Interfaces.Clients;
using BloFin.Net.Interfaces.Clients;
using Bybit.Net.Interfaces.Clients;
using Coinbase.Net.Interfaces.Clients;
using CryptoCom.Net.Interfaces.Clients;
using GateIo.Net.Interfaces.Clients;
using HTX.Net.Interfaces.Clients;
using HyperLiquid.Net.Interfaces.Clients;
using Kraken.Net.Interfaces.Clients;
using Kucoin.Net.Interfaces.Clients;
using Mexc.Net.Interfaces.Clients;
using OKX.Net.Interfaces.Clients;
using Upbit.Net.Interfaces.Clients;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;

/// <summary>
/// Holds only injected dependencies; each Create call yields a new sub-service instance, so the
/// builder keeps no per-pair state.
/// </summary>
public sealed class ExchangeChartSubServiceBuilder : IExchangeChartSubServiceBuilder
{
    /// <summary>
    /// Queried once per Create call, with the client interfaces of the selected exchange as type
    /// arguments.
    /// </summary>
    private readonly ExchangeGatewayRegistry _gateways;
    /// <summary>
    /// Passed only to the Binance, Bybit, OKX, Kucoin, Gate, Bitget, Mexc, HyperLiquid, Aster and
    /// Lighter sub-services; the others receive just their exchange client and the logger.
    /// </summary>
    private readonly AggTradeClient _aggTradeClient;
    private readonly ILogger<IExchangeChartSubService> _logger;
    /// <summary>
    /// The Lighter and Phemex sub-services take these dedicated clients instead of a registry
    /// entry, so those two exchanges are not fetched through _gateways.
    /// </summary>
    private readonly LighterMarketDataClient _lighterClient;
    private readonly PhemexMarketDataClient _phemexClient;

    public ExchangeChartSubServiceBuilder(
        ExchangeGatewayRegistry gateways,
        AggTradeClient aggTradeClient,
        ILogger<IExchangeChartSubService> logger,
        LighterMarketDataClient lighterClient,
        PhemexMarketDataClient phemexClient)
    {
        _gateways = gateways;
        _aggTradeClient = aggTradeClient;
        _logger = logger;
        _lighterClient = lighterClient;
        _phemexClient = phemexClient;
    }

    /// <summary>
    /// Throws ArgumentOutOfRangeException naming currencyPair when the pair's exchange type has no
    /// case below, before any service is created or initialized. Example: a Kraken pair yields a
    /// KrakenChartSubService built from the registry's Kraken clients and the logger, with no
    /// aggregate-trade client.
    /// </summary>
    public IExchangeChartSubService Create(CurrencyPair currencyPair, string interval)
    {
        // Only the chosen case runs, so the registry is asked for the clients of that one exchange
        // and never for the others during this call.
        IExchangeChartSubService service = currencyPair.ExchangeType switch
        {
            CommonExchangeType.Binance => new BinanceChartSubService(
                _gateways.Get<IBinanceRestClient, IBinanceSocketClient>(CommonExchangeType.Binance), _aggTradeClient, _logger),
            CommonExchangeType.Bybit => new BybitChartSubService(
                _gateways.Get<IBybitRestClient, IBybitSocketClient>(CommonExchangeType.Bybit), _aggTradeClient, _logger),
            CommonExchangeType.OKX => new OkxChartSubService(
                _gateways.Get<IOKXRestClient, IOKXSocketClient>(CommonExchangeType.OKX), _aggTradeClient, _logger),
            CommonExchangeType.Kucoin => new KucoinChartSubService(
                _gateways.Get<IKucoinRestClient, IKucoinSocketClient>(CommonExchangeType.Kucoin), _aggTradeClient, _logger),
            CommonExchangeType.Gate => new GateChartSubService(
                _gateways.Get<IGateIoRestClient, IGateIoSocketClient>(CommonExchangeType.Gate), _aggTradeClient, _logger),
            CommonExchangeType.Bitget => new BitgetChartSubService(
                _gateways.Get<IBitgetRestClient, IBitgetSocketClient>(CommonExchangeType.Bitget), _aggTradeClient, _logger),
            CommonExchangeType.Mexc => new MexcChartSubService(
                _gateways.Get<IMexcRestClient, IMexcSocketClient>(CommonExchangeType.Mexc), _aggTradeClient, _logger),
            CommonExchangeType.HTX => new HtxChartSubService(
                _gateways.Get<IHTXRestClient, IHTXSocketClient>(CommonExchangeType.HTX), _logger),
            CommonExchangeType.HyperLiquid => new HyperLiquidChartSubService(
                _gateways.Get<IHyperLiquidRestClient, IHyperLiquidSocketClient>(CommonExchangeType.HyperLiquid), _aggTradeClient, _logger),
            CommonExchangeType.Upbit => new UpbitChartSubService(
                _gateways.Get<IUpbitRestClient, IUpbitSocketClient>(CommonExchangeType.Upbit), _logger),
            CommonExchangeType.BingX => new BingXChartSubService(
                _gateways.Get<IBingXRestClient, IBingXSocketClient>(CommonExchangeType.BingX), _logger),
            CommonExchangeType.Aster => new AsterChartSubService(
                _gateways.Get<IAsterRestClient, IAsterSocketClient>(CommonExchangeType.Aster), _aggTradeClient, _logger),
            CommonExchangeType.Lighter => new LighterChartSubService(
                _lighterClient, _aggTradeClient, _logger),
            CommonExchangeType.Bitmart => new BitmartChartSubService(
                _gateways.Get<IBitMartRestClient, IBitMartSocketClient>(CommonExchangeType.Bitmart), _logger),
            CommonExchangeType.Blofin => new BlofinChartSubService(
                _gateways.Get<IBloFinRestClient, IBloFinSocketClient>(CommonExchangeType.Blofin), _logger),
            CommonExchangeType.Phemex => new PhemexChartSubService(_phemexClient, _logger),
            CommonExchangeType.Kraken => new KrakenChartSubService(
                _gateways.Get<IKrakenRestClient, IKrakenSocketClient>(CommonExchangeType.Kraken), _logger),
            CommonExchangeType.CryptoCom => new CryptoComChartSubService(
                _gateways.Get<ICryptoComRestClient, ICryptoComSocketClient>(CommonExchangeType.CryptoCom), _logger),
            CommonExchangeType.Coinbase => new CoinbaseChartSubService(
                _gateways.Get<ICoinbaseRestClient, ICoinbaseSocketClient>(CommonExchangeType.Coinbase), _logger),
            _ => throw new ArgumentOutOfRangeException(nameof(currencyPair))
        };

        // Construction and initialization are separate steps; the pair and interval are bound
        // here, so the caller receives a service that is already initialized, and the interval
        // string is passed through without any check in this class.
        service.Initialize(currencyPair, interval);
        return service;
    }
}
