/*
 * Fills the spot-positions sub-service contract for exchange type 14 without contacting any
 * exchange; the injected services are only passed to the base class. Inject returns an empty
 * position map, and reconstruction reports a zero amount, zero entry price and zero latest price,
 * so callers see no holdings for this exchange.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions.SubServices;

public class BlofinSpotPositionsSubService(
    ExchangeInfoService exchangeInfoService,
    TradingInformationContainer tradingInformationContainer,
    ECC ecc) : SpotPositionsSubServiceBase((CommonExchangeType)14, exchangeInfoService, tradingInformationContainer, ecc)
{
    public override Task<IReadOnlyDictionary<CurrencyPair, Position>> Inject(
        ApiKeyConfigurationModel apiKey,
        CancellationToken ct)
    {
        // A new empty dictionary is returned on each call, completed synchronously, and the API
        // key is not read.
        return Task.FromResult<IReadOnlyDictionary<CurrencyPair, Position>>(new Dictionary<CurrencyPair, Position>());
    }

    protected override Task<(decimal amountToReconstruct, decimal averageEntryPrice, decimal latestMatchingOrderPrice)> ReconstructSpotPositionAsync(
        string baseAsset,
        decimal? maxBaseAmountToReconstruct,
        CancellationToken ct)
    {
        // The tuple has the same shape as a failed lookup in other sub-services.
        return Task.FromResult((0m, 0m, 0m));
    }
}
