/*
 * Fetches HTX spot symbols and USDT-margined swap contracts through one REST client and maps both
 * into CurrencyPair records. BuildInitializationTasks starts one spot request and one contract
 * request without awaiting them. MapSpot converts the symbol array. MapFutures flattens the
 * contract arrays and derives each pair's assets from its contract code through SplitSymbol. Both
 * mappers stamp results with the ExchangeType property, which is HTX.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HTX.Net.Interfaces.Clients;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

public sealed class HTXInfoSubService
    : ExchangeInfoSubServiceBase<
        HTX.Net.Objects.Models.HTXSymbol[],
        HTX.Net.Objects.Models.UsdtMarginSwap.HTXContractInfo[]>
{
    private readonly IHTXRestClient _rest;

    public override CommonExchangeType ExchangeType => CommonExchangeType.HTX;
    public override string AlternativeFeeAsset => Asset.HTX.Alternative;
    public override string MainStableCoin => QuoteAsset.Tether;

    public HTXInfoSubService(
        ExchangeAvailabilityService availability,
        ECC ecc,
        ILogger<HTXInfoSubService> logger)
        : base(availability, logger)
    {
        // Only the REST client of the ExchangeInfo pair is kept; the second element is discarded.
        var (rest, _) = ecc.HTX(ExchangeClientVariant.ExchangeInfo);
        _rest = rest;
    }

    protected override ExchangeInfoInitializationTasks<
        HTX.Net.Objects.Models.HTXSymbol[],
        HTX.Net.Objects.Models.UsdtMarginSwap.HTXContractInfo[]> BuildInitializationTasks(CancellationToken ct)
    {
        var spotTask = _rest.SpotApi.ExchangeData.GetSymbolsAsync(ct);

        var futuresTasks = new List<Task<CryptoExchange.Net.Objects.WebCallResult<
            HTX.Net.Objects.Models.UsdtMarginSwap.HTXContractInfo[]>>>(1)
        {
            _rest.UsdtFuturesApi.ExchangeData.GetContractsAsync(ct: ct)
        };

        return new ExchangeInfoInitializationTasks<
            HTX.Net.Objects.Models.HTXSymbol[],
            HTX.Net.Objects.Models.UsdtMarginSwap.HTXContractInfo[]>(spotTask, futuresTasks, null);
    }

    protected override List<CurrencyPair> MapSpot(HTX.Net.Objects.Models.HTXSymbol[] data)
    {
        return data.Select(s => new CurrencyPair
        {
            Symbol = s.Name,
            Status = TradeMapper.ToCommon(s.SymbolStatus),
            BaseAsset = s.BaseAsset,
            QuoteAsset = s.QuoteAsset,
            ExchangeType = ExchangeType,
            MarketType = MarketType.Spot,
            MinLotFilter = TradeUtilities.GetTickSizeByPrecision((int)s.QuantityPrecision),
            TickSize = TradeUtilities.GetTickSizeByPrecision((int)s.PricePrecision)
        }).ToList();
    }

    protected override List<CurrencyPair> MapFutures(
        List<HTX.Net.Objects.Models.UsdtMarginSwap.HTXContractInfo[]> data)
    {
        return data.SelectMany(g => g).Select(c =>
        {
            // The base and quote assets come from the contract code, which is also the stored
            // Symbol.
            var (asset1, asset2) = SplitSymbol(c.ContractCode);

            return new CurrencyPair
            {
                Symbol = c.ContractCode,
                Status = TradeMapper.ToCommon(c.Status),
                BaseAsset = asset1,
                QuoteAsset = asset2,
                ExchangeType = ExchangeType,
                MarketType = MarketType.Futures,
                MinLotFilter = c.ContractSize,
                TickSize = c.PriceTick,
                ContractMultiplier = c.ContractSize
            };
        }).ToList();
    }

    /// <summary>
    /// Splits a dash-separated code into an upper-cased base and quote. Null, empty or blank input
    /// gives two empty strings.
    /// </summary>
    private static (string asset1, string asset2) SplitSymbol(string? symbol)
    {
        if (string.IsNullOrWhiteSpace(symbol))
        {
            return (string.Empty, string.Empty);
        }

        // Trimming and upper-casing come first, so "btc-usdt" yields ("BTC", "USDT"), while the
        // stored Symbol keeps its original case.
        var normalized = symbol.Trim().ToUpperInvariant();
        // Empty pieces are dropped and each piece is trimmed, so a leading, trailing or doubled
        // dash does not add to the piece count.
        var parts = normalized.Split('-', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        if (parts.Length == 2)
        {
            return (parts[0], parts[1]);
        }

        // Anything other than exactly two pieces returns the whole normalized code as base with an
        // empty quote. For example, "BTCUSDT" gives ("BTCUSDT", ""), and "-usdt", which is one
        // piece once the empty one is dropped, gives ("-USDT", "").
        return (normalized, string.Empty);
    }
}
