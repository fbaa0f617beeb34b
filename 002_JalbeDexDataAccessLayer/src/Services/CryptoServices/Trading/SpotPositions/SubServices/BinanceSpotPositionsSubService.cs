/*
 * Rebuilds the size and average entry price of a Binance spot holding from the account's recent
 * trades, and reports the current price with them. Inject picks a REST client for the key's
 * environment, stores it in _restClient, and passes the spot account type to the base class's
 * InjectSpotPositions. ReconstructSpotPositionAsync reads that stored client, so Inject must run
 * first on the same instance. The reconstruction replays trades into buy lots that sells consume
 * first-in, first-out, and can then cap the result to the newest lots.
 */
using JalbeDex.ApplicationCore.Primitives;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using Binance.Net.Interfaces.Clients;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions.SubServices;

/// <summary>
/// Interfaces with Binance utilization.
/// </summary>
public class BinanceSpotPositionsSubService(
    ExchangeInfoService exchangeInfoService,
    TradingInformationContainer tradingInformationContainer,
    ECC ecc)
    : SpotPositionsSubServiceBase(CommonExchangeType.Binance, exchangeInfoService, tradingInformationContainer, ecc)
{
    /// <summary>
    /// Each Inject call outside the early-return environment replaces this client, and the
    /// reconstruction dereferences it without a null check.
    /// </summary>
    private IBinanceRestClient? _restClient;
    
    /// <summary>
    /// Injects the spot positions.
    /// </summary>
    /// <param name="apiKey">The API key.</param>
    /// <param name="ct">The ct.</param>
    /// <returns>
    /// Returns the spot balances asynchronously.
    /// Returns an empty dictionary for the TigerX environment.
    /// </returns>
    public override async Task<IReadOnlyDictionary<CurrencyPair, Position>> Inject(
        ApiKeyConfigurationModel apiKey, 
        CancellationToken ct)
    {
        // This branch creates no client, so _restClient keeps whatever an earlier call set.
        if (ExchangeEnvironment.TigerX.Equals(apiKey.Environment))
        {
            // TigerX - Spot has no current access in this way.
            return new Dictionary<CurrencyPair, Position>();
        }
        
        // Only the client is kept; the second tuple value is discarded.
        var (client, _) = ECC.Binance(ExchangeClientVariant.ApiKey, apiKey.Environment);
        _restClient = client;
        
        var assetCodes = new HashSet<CommonAccountType> { CommonAccountType.Spot };
        
        return await InjectSpotPositions(assetCodes, ct);
    }
    
    /// <summary>
    /// Reconstructs the spot position.
    /// </summary>
    /// <param name="baseAsset">The base asset name.</param>
    /// <param name="maxBaseAmountToReconstruct">The max base amount to reconstruct.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The reconstructed spot position.</returns>
    protected override async Task<(decimal amountToReconstruct, decimal averageEntryPrice, decimal latestMatchingOrderPrice)> ReconstructSpotPositionAsync(
        string baseAsset,
        decimal? maxBaseAmountToReconstruct,
        CancellationToken ct)
    {
        var pair = GetPrioritizedCurrencyPair(baseAsset);
        // With no pair there is nothing to price or replay, so all three values are zero.
        if (pair is null)
        {
            return new ValueTuple<decimal, decimal, decimal>(decimal.Zero, decimal.Zero, decimal.Zero);
        }

        var priceResult = 
            await _restClient!.SpotApi.ExchangeData.GetPriceAsync(pair.Symbol, ct);
        // Only a failed price lookup zeroes the third value; later failures still return the
        // price.
        if (!priceResult.Success)
        {
            return new ValueTuple<decimal, decimal, decimal>(decimal.Zero, decimal.Zero, decimal.Zero);
        }
        
        var mark = priceResult.Data.Price;
        // At most 50 trades are fetched, so holdings built from older trades are not replayed.
        var tradeResult = 
            await _restClient.SpotApi.Trading.GetUserTradesAsync(pair.Symbol, limit: 50, ct: ct);
        if (!tradeResult.Success)
        {
            return new ValueTuple<decimal, decimal, decimal>(decimal.Zero, decimal.Zero, mark);
        }
        
        var lots = new List<Lot>();
        // Trades are replayed oldest first, so each sell consumes the earliest remaining lots.
        foreach (var trade in tradeResult.Data.OrderBy(b => b.Timestamp))
        {
            if (trade.IsBuyer)
            {
                decimal qty = trade.Quantity;
                decimal amt = trade.Price * trade.Quantity;

                // Example: buying 1 at 100 with a fee of 0.001 in the base asset gives qty 0.999
                // and cost 100, a basis of about 100.1. A fee in the quote asset raises the cost
                // instead, and fees in other assets are ignored.
                if (!string.IsNullOrEmpty(trade.FeeAsset))
                {
                    if (Str.Equals(trade.FeeAsset, pair.BaseAsset))
                    {
                        qty -= Math.Abs(trade.Fee);
                    }
                    else if (Str.Equals(trade.FeeAsset, pair.QuoteAsset))
                    {
                        amt += Math.Abs(trade.Fee);
                    }
                }

                // Skipping keeps the division by qty below from dividing by zero.
                if (qty <= decimal.Zero)
                    continue;
                
                lots.Add(new Lot(
                    trade.Timestamp,
                    amt / qty,   // cost basis
                    qty
                ));
                
                continue;
            }

            // A sell larger than all open lots just empties them, and the excess is dropped.
            decimal sellQty = trade.Quantity;

            for (int i = 0; i < lots.Count && sellQty > decimal.Zero; i++)
            {
                decimal used = Math.Min(lots[i].Volume, sellQty);
                lots[i].Volume -= used;
                sellQty -= used;
            }

            // Emptied lots are removed so the sums below count only open volume.
            lots.RemoveAll(b => b.Volume <= decimal.Zero);
        }

        // Example: buys of 2 at 100 and 1 at 130, then a sell of 1.5, leave 0.5 at 100 and 1 at
        // 130. That gives a quantity of 1.5 and an average of (50 + 130) / 1.5 = 120.
        decimal fifoQty = lots.Sum(b => b.Volume);
        if (fifoQty <= decimal.Zero)
        {
            return new ValueTuple<decimal, decimal, decimal>(decimal.Zero, decimal.Zero, mark);
        }
        
        // A null or non-positive cap means the whole FIFO remainder is returned.
        if (maxBaseAmountToReconstruct is { } maxBaseAmount
            && maxBaseAmount > decimal.Zero)
        {
            var selected = new List<(decimal usedQty, decimal price)>();
            decimal remaining = maxBaseAmount;
            // Lots are taken newest first. In the example above a cap of 1.2 takes 1 at 130 and
            // 0.2 at 100, averaging 150 / 1.2 = 125. A cap above the open quantity takes every
            // lot.
            foreach (var lot in lots.OrderByDescending(b => b.Timestamp))
            {
                if (remaining <= decimal.Zero)
                    break;
                
                decimal available = lot.Volume;
                if (available <= remaining)
                {
                    selected.Add((lot.Volume, lot.Price));
                    remaining -= available;
                }
                else
                {
                    decimal used = remaining;
                    selected.Add((used, lot.Price));
                    remaining = decimal.Zero;
                }
            }
            
            decimal selectedQty = selected.Sum(x => x.usedQty);
            if (selectedQty <= decimal.Zero)
            {
                return new ValueTuple<decimal, decimal, decimal>(decimal.Zero, decimal.Zero, mark);
            }
            decimal weightedCost = selected.Sum(x => x.usedQty * x.price);
            return new ValueTuple<decimal, decimal, decimal>(selectedQty, weightedCost / selectedQty, mark);
        }
        
        // The average entry is the volume-weighted price over all open lots.
        decimal fifoCost = lots.Sum(b => b.Volume * b.Price);
        return new ValueTuple<decimal, decimal, decimal>(fifoQty, fifoCost / fifoQty, mark);
    }
}
