/*
 * Rebuilds an estimated spot holding for one base asset on Bitget from recent account trades.
 * Inject creates a REST client for the API key's environment, stores it, and hands control to the
 * base class's InjectSpotPositions for the spot account; the reconstruct override uses that stored
 * client, so Inject must run first. Reconstruction replays buys as cost lots, lets sells drain the
 * oldest lots, then averages the cost of what remains, or of the newest lots up to a cap, and
 * returns it with the last ticker price.
 */
using Bitget.Net.Enums.V2;
using Bitget.Net.Interfaces.Clients;
using Bitget.Net.Interfaces.Clients.SpotApiV2;
using Bitget.Net.Objects.Models.V2;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions.SubServices;

public class BitgetSpotPositionsSubService(
    ExchangeInfoService exchangeInfoService,
    TradingInformationContainer tradingInformationContainer,
    ECC ecc) : SpotPositionsSubServiceBase((CommonExchangeType)5, exchangeInfoService, tradingInformationContainer, ecc)
{
    /// <summary>
    /// Set only by Inject; ReconstructSpotPositionAsync dereferences it without a null check.
    /// </summary>
    private IBitgetRestClient? _bitgetRestClient;

    public override async Task<IReadOnlyDictionary<CurrencyPair, Position>> Inject(
        ApiKeyConfigurationModel apiKeyConfigurationModel,
        CancellationToken ct)
    {
        (var bitgetRestClient, _) = ECC.Bitget(ExchangeClientVariant.ApiKey, apiKeyConfigurationModel.Environment);
        _bitgetRestClient = bitgetRestClient;

        return await InjectSpotPositions(new HashSet<CommonAccountType> { CommonAccountType.Spot }, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns all zeros when no pair, ticker or price is found; once a price is known, it is
    /// returned as the third item even when no holding is rebuilt.
    /// </summary>
    protected override async Task<(decimal amountToReconstruct, decimal averageEntryPrice, decimal latestMatchingOrderPrice)> ReconstructSpotPositionAsync(
        string baseAsset,
        decimal? maxBaseAmountToReconstruct,
        CancellationToken ct)
    {
        var curPair = GetPrioritizedCurrencyPair(baseAsset);
        if (curPair is null)
            return (0m, 0m, 0m);

        var tickersResult = await _bitgetRestClient!.SpotApiV2.ExchangeData.GetTickersAsync(curPair.Symbol, ct).ConfigureAwait(false);
        if (!tickersResult.Success)
            return (0m, 0m, 0m);

        var markPrice = tickersResult.Data.FirstOrDefault()?.LastPrice;
        if (!markPrice.HasValue)
            return (0m, 0m, 0m);

        // Only up to 50 trades ending now are requested, so older buys never become lots.
        var userTradesResult = await _bitgetRestClient.SpotApiV2.Trading.GetUserTradesAsync(
            curPair.Symbol,
            endTime: DateTime.UtcNow,
            limit: 50,
            ct: ct).ConfigureAwait(false);

        if (!userTradesResult.Success)
            return (0m, 0m, markPrice.Value);

        var positions = new List<Lot>();

        // Trades are replayed oldest first so each sell reduces only lots bought before it.
        foreach (var trade in userTradesResult.Data.OrderBy(t => t.CreateTime))
        {
            if (trade.Side == OrderSide.Buy)
            {
                var netQty = trade.Quantity;
                var cost = trade.Price * trade.Quantity;

                // A base-asset fee shrinks the quantity received and a quote-asset fee raises the
                // cost, so lot prices include fees: buying 2 at 10 with a 0.01 base fee gives 1.99
                // at 20/1.99, about 10.05.
                if (!string.IsNullOrEmpty(trade.Fees.FeeAsset))
                {
                    if (Str.Equals(trade.Fees.FeeAsset, curPair.BaseAsset))
                        netQty -= Math.Abs(trade.Fees.TotalFee);
                    else if (Str.Equals(trade.Fees.FeeAsset, curPair.QuoteAsset))
                        cost += Math.Abs(trade.Fees.TotalFee);
                }

                // Also guards the division when fees consume the whole quantity.
                if (netQty > 0)
                    positions.Add(new Lot(trade.CreateTime, cost / netQty, netQty));
            }
            else
            {
                var remainingToSell = trade.Quantity;

                // Sells drain lots from the front of the list, the oldest, until the sold quantity
                // is used up; any excess beyond held lots is ignored.
                for (var i = 0; i < positions.Count && remainingToSell > 0; i++)
                {
                    var deduction = Math.Min(positions[i].Volume, remainingToSell);
                    positions[i].Volume -= deduction;
                    remainingToSell -= deduction;
                }

                positions.RemoveAll(static b => b.Volume <= 0);
            }
        }

        var totalBase = positions.Sum(static b => b.Volume);
        if (totalBase <= 0)
            return (0m, 0m, markPrice.Value);

        // With a positive cap, the newest lots fill it first, the last one partially: lots 0.5 at
        // 100 (older) and 1 at 120 with cap 1.2 give 1 at 120 plus 0.2 at 100, so 1.2 at 140/1.2 ≈
        // 116.67.
        if (maxBaseAmountToReconstruct is > 0)
        {
            var targetAmount = maxBaseAmountToReconstruct.Value;
            var selectedPositions = new List<(decimal Qty, decimal Price)>();
            var remainingToSelect = targetAmount;

            foreach (var position in positions.OrderByDescending(static x => x.Timestamp))
            {
                if (remainingToSelect <= 0)
                    break;

                if (position.Volume <= remainingToSelect)
                {
                    selectedPositions.Add((position.Volume, position.Price));
                    remainingToSelect -= position.Volume;
                }
                else
                {
                    var partialQty = remainingToSelect;
                    selectedPositions.Add((partialQty, position.Price));
                    remainingToSelect = 0;
                }
            }

            var totalSelectedQty = selectedPositions.Sum(static x => x.Qty);
            if (totalSelectedQty <= 0)
                return (0m, 0m, markPrice.Value);

            var totalSelectedCost = selectedPositions.Sum(static x => x.Qty * x.Price);
            return (totalSelectedQty, totalSelectedCost / totalSelectedQty, markPrice.Value);
        }

        // Without a cap, all remaining volume is returned at its volume-weighted price, 170/1.5 ≈
        // 113.33 for the same lots.
        var totalCostBasis = positions.Sum(static b => b.Volume * b.Price);
        return (totalBase, totalCostBasis / totalBase, markPrice.Value);
    }
}
