/*
 * Rebuilds an OKX spot position for one base asset from the account's recent fills and returns the
 * held amount, the average entry price and the latest ticker price. Inject must run first, because
 * it stores the REST client that ReconstructSpotPositionAsync uses, then passes only the Spot
 * account type to the base class. Buys become cost lots, sells use up lots oldest first, and the
 * remaining lots give a volume-weighted entry price, optionally limited to the newest lots up to a
 * cap.
 */
using OKX.Net.Interfaces.Clients;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions.SubServices;

public class OkxSpotPositionsSubService(
    ExchangeInfoService exchangeInfoService,
    TradingInformationContainer tradingInformationContainer,
    ECC ecc
) : SpotPositionsSubServiceBase(CommonExchangeType.OKX, exchangeInfoService, tradingInformationContainer, ecc)
{
    /// <summary>
    /// Set only by Inject and null until then.
    /// </summary>
    private IOKXRestClient? _okxRestClient;

    public override async Task<IReadOnlyDictionary<CurrencyPair, Position?>> Inject(
        ApiKeyConfigurationModel apiKeyConfigurationModel, CancellationToken ct)
    {
        (_okxRestClient, _) = ECC.OKX(ExchangeClientVariant.ApiKey, apiKeyConfigurationModel.Environment);

        return await InjectSpotPositions(new HashSet<CommonAccountType> { CommonAccountType.Spot }, ct);
    }

    protected override async Task<(decimal amountToReconstruct, decimal averageEntryPrice, decimal latestMatchingOrderPrice)> ReconstructSpotPositionAsync(
        string baseAsset, decimal? maxBaseAmountToReconstruct, CancellationToken ct)
    {
        var currencyPair = GetPrioritizedCurrencyPair(baseAsset);

        if (currencyPair is null)
            return (0m, 0m, 0m);

        // If there is no currency pair, the ticker call fails or it has no last price, every
        // element of the tuple is zero. Later exits keep the current price.
        var tickerResult = await _okxRestClient!.UnifiedApi.ExchangeData.GetTickerAsync(currencyPair.Symbol, ct);

        if (!tickerResult.Success)
            return (0m, 0m, 0m);

        var currentPrice = tickerResult.Data.LastPrice;

        if (!currentPrice.HasValue)
            return (0m, 0m, 0m);

        // Only up to 50 fills are read, so older buys and sells are not part of the rebuilt
        // position.
        var tradesResult = await _okxRestClient.UnifiedApi.Trading.GetUserTradesAsync(symbol: currencyPair.Symbol, endTime: DateTime.UtcNow, limit: 50, ct: ct);

        if (!tradesResult.Success)
            return (0m, 0m, currentPrice.Value);

        var lots = new List<Lot>();

        // Ordering by fill time lets each sell use up the buys that came before it.
        foreach (var trade in tradesResult.Data.OrderBy(x => x.FillTime))
        {
            if (trade.QuantityFilled is null || trade.FillPrice is null)
                continue;

            if (trade.OrderSide == OKX.Net.Enums.OrderSide.Buy)
            {
                var quoteAmount = trade.FillPrice * trade.QuantityFilled;
                var baseQty = trade.QuantityFilled;

                // A fee in the base asset lowers the quantity received, and a fee in the quote
                // asset raises the cost. For example, buying 2 at 100 with a 0.002 base fee gives
                // a lot of 1.998 priced at 200 / 1.998 ≈ 100.10.
                if (!string.IsNullOrEmpty(trade.FeeAsset) &&
                    Str.Equals(trade.FeeAsset, currencyPair.BaseAsset))
                    baseQty -= Math.Abs(trade.Fee ?? 0m);
                else if (!string.IsNullOrEmpty(trade.FeeAsset) &&
                         Str.Equals(trade.FeeAsset, currencyPair.QuoteAsset))
                    quoteAmount += Math.Abs(trade.Fee ?? 0m);

                if (baseQty > 0)
                    lots.Add(new Lot(trade.FillTime, quoteAmount!.Value / baseQty!.Value, baseQty!.Value));
            }
            else
            {
                var sellQty = trade.QuantityFilled;

                // Sells use up lots oldest first. With lots of 1 and 2 and a sell of 1.5, the
                // first lot empties and the second keeps 1.5. Any amount sold beyond the lots is
                // dropped.
                for (var i = 0; i < lots.Count && sellQty > 0; i++)
                {
                    var consume = Math.Min(lots[i].Volume, sellQty!.Value);
                    lots[i].Volume -= consume;
                    sellQty -= consume;
                }

                lots.RemoveAll(x => x.Volume <= 0);
            }
        }

        var baseAmount = lots.Sum(x => x.Volume);

        if(baseAmount <= 0)
            return (0m, 0m, currentPrice.Value);

        // The cap takes the newest lots first and splits the last one. With lots 1@100 (older) and
        // 2@120 (newer) and a cap of 2.5, it uses 2@120 and 0.5@100, giving an average of 290 /
        // 2.5 = 116.
        if (maxBaseAmountToReconstruct.HasValue && maxBaseAmountToReconstruct > 0m)
        {
            var amountToUse = maxBaseAmountToReconstruct.Value;
            var selectedLots = new List<(decimal Volume, decimal Price)>();

            foreach (var lot in lots.OrderByDescending(x => x.Timestamp))
            {
                if (amountToUse <= 0)
                    break;

                var lotVolume = lot.Volume;

                if (lotVolume <= amountToUse)
                {
                    selectedLots.Add((lot.Volume, lot.Price));
                    amountToUse -= lotVolume;
                }
                else
                {
                    var partialVolume = amountToUse;
                    selectedLots.Add((partialVolume, lot.Price));
                    amountToUse = 0;
                }
            }

            var totalVolume = selectedLots.Sum(x => x.Volume);

            if(totalVolume <= 0)
                return (0m, 0m, currentPrice.Value);

            var weighted = selectedLots.Sum(x => x.Price * x.Volume);

            return (totalVolume, weighted / totalVolume, currentPrice.Value);
        }

        // Without a positive cap, the average covers every remaining lot.
        var totalWeighted = lots.Sum(x => x.Volume * x.Price);

        return (baseAmount, totalWeighted / baseAmount, currentPrice.Value);
    }
}
