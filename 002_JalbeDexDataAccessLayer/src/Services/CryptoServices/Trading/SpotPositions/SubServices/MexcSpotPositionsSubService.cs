/*
 * Rebuilds a spot holding on MEXC from the user's recent trade fills to estimate its size and
 * average entry price. Inject gets a REST client for the key's environment, stores it, and hands
 * off to the base class for the Spot account. ReconstructSpotPositionAsync uses that stored
 * client, so Inject must run first. Buys become cost lots, sells drain the oldest lots first, and
 * the remaining lots can be trimmed to a requested amount, newest first.
 */
using Mexc.Net.Extensions;
using Mexc.Net.Interfaces.Clients;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions.SubServices;

public class MexcSpotPositionsSubService(
    ExchangeInfoService exchangeInfoService,
    TradingInformationContainer tradingInformationContainer,
    ECC ecc
) : SpotPositionsSubServiceBase(
    CommonExchangeType.Mexc,
    exchangeInfoService,
    tradingInformationContainer,
    ecc)
{
    private IMexcRestClient? _api;

    public override async Task<IReadOnlyDictionary<CurrencyPair, Position>> Inject(ApiKeyConfigurationModel apiKey, CancellationToken ct)
    {
        var (api, _) = ECC.Mexc(ExchangeClientVariant.ApiKey, apiKey.Environment);
        _api = api;
        return await InjectSpotPositions(new HashSet<CommonAccountType> { CommonAccountType.Spot }, ct);
    }

    protected override async Task<(decimal amountToReconstruct, decimal averageEntryPrice, decimal latestMatchingOrderPrice)> ReconstructSpotPositionAsync(string baseAsset, decimal? maxBaseAmountToReconstruct, CancellationToken ct)
    {
        var cp = GetPrioritizedCurrencyPair(baseAsset);
        // With no prioritized pair for the asset nothing can be priced, so an all-zero result is
        // returned.
        if (cp is null) return (0m, 0m, 0m);

        var ticker = await _api!.SpotApi.ExchangeData
            .GetTickerAsync(cp.Symbol, ct);

        if (!ticker.Success) return (0m, 0m, 0m);

        var currentPrice = ticker.Data.LastPrice;
        if (currentPrice == 0m) return (0m, 0m, 0m);

        // At most 50 fills are requested, so older history can fall outside what is rebuilt.
        var trades = await _api!.SpotApi.Trading.GetUserTradesAsync(cp.Symbol, endTime: DateTime.UtcNow, limit: 50, ct: ct);

        // A failed trade fetch still reports the current price, with zero amount and entry.
        if (!trades.Success)
            return (0m, 0m, currentPrice);

        var lots = new List<Lot>();

        foreach (var trade in trades.Data.OrderBy(x => x.Timestamp))
        {
            if (trade.IsBuyer)
            {
                // A fee paid in the base asset shrinks the quantity received, and a fee paid in
                // the quote asset raises the cost; buying 2 at 10 with a 0.02 base fee gives a lot
                // of 1.98 at about 10.101.
                var netQty = trade.Quantity;
                var netQuote = (trade.Price * trade.Quantity);

                if (!string.IsNullOrEmpty(trade.FeeAsset))
                {
                    if (Str.Equals(trade.FeeAsset, cp.BaseAsset))
                        netQty -= Math.Abs(trade.Fee);
                    else if (Str.Equals(trade.FeeAsset, cp.QuoteAsset))
                        netQuote += Math.Abs(trade.Fee);
                }

                if (netQty > 0m)
                    lots.Add(new(trade.Timestamp, netQuote / netQty, netQty));
            }
            else
            {
                // Sells consume lots oldest first; any sell quantity beyond all lots is dropped,
                // and sell fees are not considered.
                var remaining = trade.Quantity;
                for (var i = 0; i < lots.Count && remaining > 0m; i++)
                {
                    var consume = Math.Min(lots[i].Volume, remaining);
                    lots[i].Volume -= consume;
                    remaining -= consume;
                }

                lots.RemoveAll(l => l.Volume <= 0m);
            }
        }

        var volume = lots.Sum(b => b.Volume);
        if (volume <= 0m) return (0m, 0m, currentPrice);
        // Cap example: lots of 1 at 10 (older) and 2 at 12 (newer) with a cap of 2.5 take 2 at 12,
        // then 0.5 at 10, giving 2.5 at 11.6.
        if (maxBaseAmountToReconstruct is > 0m)
        {
            var targetVolume = maxBaseAmountToReconstruct.Value;

            var consumed = new List<(decimal volume, decimal price)>();

            foreach (var lot in lots.OrderByDescending(b => b.Timestamp))
            {
                if (targetVolume <= 0m)
                    break;

                var lotVolume = lot.Volume;

                if (lotVolume <= targetVolume)
                {
                    consumed.Add((lot.Volume, lot.Price));
                    targetVolume -= lotVolume;
                }
                else
                {
                    var partial = targetVolume;
                    consumed.Add((partial, lot.Price));
                    targetVolume = 0m;
                }
            }

            var consumedVolume = consumed.Sum(x => x.volume);

            if (consumedVolume <= 0m)
                return (0m, 0m, currentPrice);

            var weightedSum = consumed.Sum(x => x.volume * x.price);

            return (
                consumedVolume,
                weightedSum / consumedVolume,
                currentPrice
            );
        }

        // Without a positive cap, every remaining lot counts, and the entry is their
        // volume-weighted price.
        var costBasis = lots.Sum(b => b.Volume * b.Price);


        return (volume, costBasis / volume, currentPrice);
    }
}
