/*
 * Fetches Gate's spot symbols and its Tether-settled perpetual contracts through one REST client
 * and maps both into the shared CurrencyPair model. BuildInitializationTasks starts the requests
 * without awaiting them. MapSpot converts the spot array, and MapFutures flattens the list of
 * contract arrays; each tags its results with Gate and its market type. Neither mapper keeps
 * state, so they can run in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GateIo.Net.Interfaces.Clients;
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

public sealed class GateInfoSubService
    : ExchangeInfoSubServiceBase<
        GateIo.Net.Objects.Models.GateIoSymbol[],
        GateIo.Net.Objects.Models.GateIoPerpFuturesContract[]>
{
    private readonly IGateIoRestClient _rest;

    public override CommonExchangeType ExchangeType => CommonExchangeType.Gate;
    public override string AlternativeFeeAsset => Asset.Gate.Alternative;
    public override string MainStableCoin => QuoteAsset.Tether;

    public GateInfoSubService(
        ExchangeAvailabilityService availability,
        ECC ecc,
        ILogger<GateInfoSubService> logger)
        : base(availability, logger)
    {
        // Only the REST half of the client pair for the ExchangeInfo variant is kept; the second
        // element is discarded.
        var (rest, _) = ecc.Gate(ExchangeClientVariant.ExchangeInfo);
        _rest = rest;
    }

    protected override ExchangeInfoInitializationTasks<
        GateIo.Net.Objects.Models.GateIoSymbol[],
        GateIo.Net.Objects.Models.GateIoPerpFuturesContract[]> BuildInitializationTasks(CancellationToken ct)
    {
        var spotTask = _rest.SpotApi.ExchangeData.GetSymbolsAsync(ct);

        // The list holds exactly one request, for contracts settled in Tether, and MapFutures
        // flattens whatever arrays it yields.
        var futuresTasks = new List<Task<CryptoExchange.Net.Objects.WebCallResult<
            GateIo.Net.Objects.Models.GateIoPerpFuturesContract[]>>>(1)
        {
            _rest.PerpetualFuturesApi.ExchangeData.GetContractsAsync(QuoteAsset.Tether, ct)
        };

        return new ExchangeInfoInitializationTasks<
            GateIo.Net.Objects.Models.GateIoSymbol[],
            GateIo.Net.Objects.Models.GateIoPerpFuturesContract[]>(spotTask, futuresTasks, null);
    }

    protected override List<CurrencyPair> MapSpot(GateIo.Net.Objects.Models.GateIoSymbol[] data)
    {
        return data.Select(s => new CurrencyPair
        {
            Symbol = s.Name,
            Status = TradeMapper.ToCommon(s.TradeStatus),
            BaseAsset = s.BaseAsset,
            QuoteAsset = s.QuoteAsset,
            ExchangeType = CommonExchangeType.Gate,
            MarketType = MarketType.Spot,
            MinLotFilter = s.MinBaseQuantity,
            MaxLotFilter = s.MaxBaseQuantity ?? 0,
            MinNotional = s.MinQuoteQuantity,
            LotQuantityPrecision = s.QuantityPrecision,
            TickSize = (decimal)Math.Pow(10, -s.PricePrecision)
        }).ToList();
    }

    protected override List<CurrencyPair> MapFutures(
        List<GateIo.Net.Objects.Models.GateIoPerpFuturesContract[]> data)
    {
        return data.SelectMany(g => g).Select(c =>
        {
            // Names are split at the first underscore, so "BTC_USDT" gives base "BTC" and quote
            // "USDT". A name with no underscore yields -1 here, and the range slices below then
            // throw.
            var underscoreIndex = c.Name.IndexOf('_');
            return new CurrencyPair
            {
                Symbol = c.Name,
                Status = CommonSymbolStatus.Trading,
                BaseAsset = c.Name[..underscoreIndex],
                QuoteAsset = c.Name[(underscoreIndex + 1)..],
                ExchangeType = CommonExchangeType.Gate,
                MarketType = MarketType.Futures,
                MinLotFilter = c.MinOrderQuantity,
                MaxLotFilter = c.MaxOrderQuantity,
                MinNotional = 0m,
                LotQuantityPrecision = TradeUtilities.GetDecimalPlaces(c.Multiplier),
                TickSize = c.OrderPriceStep,
                ContractMultiplier = c.Multiplier,
                MaxLeverage = c.MaxLeverage > 0 ? (int)c.MaxLeverage : 125
            };
        }).ToList();
    }
}
