/*
 * Loads the BloFin futures symbol list from one REST call and keeps only linear contracts, turning
 * each into a CurrencyPair. It then reports the exchange as available or unavailable.
 * InitializeService fills the shared _pairs list, and Snapshot hands out a copy of it. A timeout,
 * an error response or an exception all leave the list as it was and mark the exchange
 * unavailable. A successful load replaces the list as a whole.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using BloFin.Net.Clients;
using BloFin.Net.Enums;
using BloFin.Net.Objects.Models;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;
using Microsoft.Extensions.Logging;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

/// <summary>
/// BloFin FUTURES exchange info sub-service. Fetches execution info <see cref="BloFinSymbol"/>
/// (Symbol, BaseAsset, QuoteAsset, Status, MinQuantity, MaxLimitQuantity, LotSize, TickSize,
/// ContractSize, ContractType) through the <see cref="ECC"/> factory.
/// Linear futures only.
/// </summary>
public sealed class BlofinInfoSubService : InitializableService, IExchangeInfoService
{
    private readonly ExchangeAvailabilityService _availability;
    private readonly BloFinRestClient _restClient;
    private readonly ILogger<BlofinInfoSubService> _logger;
    /// <summary>
    /// Written only by InitializeService, after the response has been checked; Snapshot copies it
    /// out, so callers never hold this list itself.
    /// </summary>
    private readonly List<CurrencyPair> _pairs = [];

    public CommonExchangeType ExchangeType => CommonExchangeType.Blofin;

    public string AlternativeFeeAsset => "USDT";

    public string MainStableCoin => "USDT";

    public event Action<SymbolUpdate>? SymbolUpdated;

    public BlofinInfoSubService(
        ExchangeAvailabilityService availability,
        ECC ecc,
        ILogger<BlofinInfoSubService> logger)
    {
        _availability = availability;
        _logger = logger;

        // The factory returns a pair; only the REST client is kept, since symbol data is fetched
        // once over REST and not streamed.
        var (restClient, _) = ecc.Blofin(ExchangeClientVariant.ExchangeInfo);
        _restClient = restClient;
    }

    protected override async Task InitializeService(CancellationToken ct = default)
    {
        _logger.LogInformation("Initializing {Exchange} exchange info", ExchangeType);

        var initTimeout = TimeSpan.FromSeconds(60);
        try
        {
            // The request is started here but not awaited directly, so it can race the 60 second
            // delay below.
            var symbols = _restClient.FuturesApi.ExchangeData.GetSymbolsAsync(ct: ct);
            var timeoutTask = Task.Delay(initTimeout, ct);
            // If ct is cancelled, the delay task completes first as cancelled and WhenAny returns
            // it, so cancellation takes the timeout branch instead of throwing. On either early
            // return the symbols task is left running and is never awaited.
            var completed = await Task.WhenAny(symbols, timeoutTask);

            if (completed == timeoutTask)
            {
                _logger.LogWarning("{Exchange} initialization timed out after 60 seconds", ExchangeType);
                _availability.NotifyExchangeUnavailable(ExchangeType);
                return;
            }

            // Result returns at once because this task has already completed; if the call faulted,
            // it throws and the catch below handles it.
            var response = symbols.Result;
            if (!response.Success)
            {
                _logger.LogError("{Exchange} RestClient returned error: {Error}", ExchangeType, response.Error);
                _availability.NotifyExchangeUnavailable(ExchangeType);
                return;
            }

            // A null Data becomes an empty list, so a successful response with no symbols still
            // marks the exchange available, with a count of 0.
            var mapped = (response.Data ?? [])
                .Where(s => s.ContractType == ContractType.Linear)
                .Select(Map)
                .ToList();

            // Clearing happens only after a successful mapping, so a failed attempt keeps the
            // earlier symbols.
            _pairs.Clear();
            _pairs.AddRange(mapped);

            _logger.LogInformation(
                "{Exchange} symbols loaded successfully. Count: {Count}",
                ExchangeType,
                _pairs.Count);

            _availability.NotifyExchangeAvailable(ExchangeType);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to initialize {Exchange}", ExchangeType);
            _availability.NotifyExchangeUnavailable(ExchangeType);
        }
    }

    /// <summary>
    /// The spread copies _pairs into a new collection, so a later reload does not change a snapshot
    /// that was already returned.
    /// </summary>
    public ExchangeInfoSnapshot Snapshot()
        => new(ExchangeType, AlternativeFeeAsset, MainStableCoin, [.. _pairs]);

    Task IExchangeInfoService.Initialize(CancellationToken ct) => Initialize(ct);

    private CurrencyPair Map(BloFinSymbol symbol)
    {
        // The lot size acts as the quantity step, and its decimal places are also used as the
        // quantity precision.
        var step = symbol.LotSize;

        // A TickSize of 0 or below is replaced by TradeUtilities.MinPrecision; BloFin's
        // ContractSize becomes the contract multiplier.
        return new CurrencyPair
        {
            Symbol = symbol.Symbol,
            BaseAsset = symbol.BaseAsset,
            QuoteAsset = symbol.QuoteAsset,
            Status = TradeMapper.ToCommon(symbol.Status),
            ExchangeType = ExchangeType,
            MarketType = MarketType.Futures,
            MinLotFilter = symbol.MinQuantity,
            MaxLotFilter = symbol.MaxLimitQuantity,
            LotQuantityStep = step,
            LotQuantityPrecision = TradeUtilities.GetEffectiveDecimalPlaces(step),
            TickSize = symbol.TickSize > 0 ? symbol.TickSize : TradeUtilities.MinPrecision,
            ContractMultiplier = symbol.ContractSize
        };
    }
}
