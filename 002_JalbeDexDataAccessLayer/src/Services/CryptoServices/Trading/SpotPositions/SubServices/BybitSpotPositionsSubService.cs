/*
 * Rebuilds the size and average entry price of a Bybit spot holding from the account's recent
 * trades. Inject must run first: it stores the REST client returned by ECC.Bybit in _restClient,
 * then hands off to the base InjectSpotPositions for the unified account type, which is expected
 * to call ReconstructSpotPositionAsync. Reconstruction fetches the last market price and up to 50
 * user trades. It replays the trades in time order as FIFO lots, then averages what remains,
 * either all of it or only the newest lots up to a cap.
 */
using Bybit.Net.Enums;
using Bybit.Net.Interfaces.Clients;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using System.Runtime.CompilerServices;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions.SubServices;

public class BybitSpotPositionsSubService
    : SpotPositionsSubServiceBase
{
    /// <summary>
    /// Stays null until Inject assigns it, and ReconstructSpotPositionAsync dereferences it with
    /// the null-forgiving operator, so calling reconstruction before Inject throws a
    /// NullReferenceException.
    /// </summary>
    private IBybitRestClient? _restClient;



    public BybitSpotPositionsSubService(
        ExchangeInfoService exchangeInfoService,
        TradingInformationContainer tradingInformationContainer,
        ECC ecc
    )
        : base(
            CommonExchangeType.Bybit,
            exchangeInfoService,
            tradingInformationContainer,
            ecc
        )
    {
        _restClient = null;
    }



    public override async Task<IReadOnlyDictionary<CurrencyPair, Position>> Inject(
        ApiKeyConfigurationModel apiKey,
        CancellationToken ct
    )
    {
        (
            _restClient,
            _
        ) = ECC.Bybit(
            ExchangeClientVariant.ApiKey,
            apiKey.Environment
        );

        return await InjectSpotPositions(
            [CommonAccountType.Unified],
            ct
        );
    }



    protected override async Task<(decimal amountToReconstruct, decimal averageEntryPrice, decimal latestMatchingOrderPrice)> ReconstructSpotPositionAsync(
        string baseAsset,
        decimal? maxBaseAmountToReconstruct,
        CancellationToken ct
    )
    {
        // An asset with no resolvable pair, a failed ticker call or a missing last price all
        // return an all-zero tuple, because no market price is known yet.
        var cp = GetPrioritizedCurrencyPair(baseAsset);

        if (cp == null)
            return (0m, 0m, 0m);

        var ticker = await _restClient!.V5Api.ExchangeData.GetSpotTickersAsync(
            cp.Symbol,
            ct
        );

        if (!ticker.Success)
            return (0m, 0m, 0m);

        decimal? marketPrice = ticker.Data.List.FirstOrDefault()?.LastPrice;

        if (marketPrice == null)
            return (0m, 0m, 0m);

        var tradeResp = await _restClient.V5Api.Trading.GetUserTradesAsync(
            category: Category.Spot,
            symbol: cp.Symbol,
            endTime: DateTime.UtcNow,
            limit: 50,
            ct: ct
        );

        // Once the market price is known, every later early exit still returns it as the third
        // value, with a zero amount and a zero entry price.
        if (!tradeResp.Success)
            return (0m, 0m, marketPrice.Value);

        List<Lot> inventory = [];

        // Trades are sorted by timestamp, with trade ID, order ID and remaining quantity breaking
        // ties, so each replay applies same-time fills in a fixed order.
        foreach (var t in tradeResp.Data.List
            .OrderBy(b => b.Timestamp)
            .ThenBy(b => b.TradeId)
            .ThenBy(b => b.OrderId)
            .ThenBy(b => b.QuantityRemaining))
        {
            if (t.Side == OrderSide.Buy)
            {
                decimal quantity = t.Quantity;
                decimal cost = t.Price * t.Quantity;

                if (!string.IsNullOrEmpty(t.FeeAsset))
                {
                    // A fee paid in the base asset reduces the quantity received, and a fee paid
                    // in the quote asset adds to the cost, so the lot price is cost per net unit;
                    // for example, buying 1 at 100 with a quote fee of 1 yields a lot of 1 at 101.
                    if (Str.Equals(t.FeeAsset, cp.BaseAsset))
                        quantity -= Math.Abs(t.Fee ?? 0m);

                    else if (Str.Equals(t.FeeAsset, cp.QuoteAsset))
                        cost += Math.Abs(t.Fee ?? 0m);
                }

                // A base-asset fee that consumes the whole fill would leave zero or negative
                // quantity, which is skipped here so the division below never divides by zero.
                if (quantity <= 0m)
                    continue;

                inventory.Add(new(
                    t.Timestamp,
                    cost / quantity,
                    quantity
                ));
            }

            else
            {
                decimal remainingToSell = t.Quantity;

                // Sells consume the oldest lots first; any sell quantity beyond what the lots hold
                // is simply dropped.
                for (int l = 0; l < inventory.Count && remainingToSell > 0m; l++)
                {
                    decimal sell = Math.Min(inventory[l].Volume, remainingToSell);

                    inventory[l].Volume -= sell;
                    remainingToSell -= sell;
                }

                // Lots that are fully sold are removed so they add nothing to stakedAmount or to
                // the averages below.
                inventory.RemoveAll(b => b.Volume <= 0m);
            }
        }



        decimal stakedAmount = inventory.Sum(b => b.Volume);

        if (stakedAmount <= 0m)
            return (0m, 0m, marketPrice.Value);



        // A positive cap averages only the newest lots up to that amount; for example, lots of 1
        // at 100 (older) and 2 at 120 with a cap of 2.5 take 2 at 120 and 0.5 at 100, giving 2.5
        // at 116.
        if (maxBaseAmountToReconstruct != null && maxBaseAmountToReconstruct > 0m)
        {
            decimal remainingToReconstruct = maxBaseAmountToReconstruct.Value;
            List<(decimal volume, decimal price)> informants = [];

            foreach (var lot in inventory.OrderByDescending(b => b.Timestamp))
            {
                if (remainingToReconstruct <= 0m)
                    break;

                decimal volume = lot.Volume;

                if (volume <= remainingToReconstruct)
                {
                    informants.Add((lot.Volume, lot.Price));

                    remainingToReconstruct -= volume;
                }

                else
                {
                    decimal takeAmount = remainingToReconstruct;

                    informants.Add((takeAmount, lot.Price));

                    remainingToReconstruct = 0m;
                }
            }

            decimal takingVolume = informants.Sum(b => b.volume);

            if (takingVolume <= 0m)
                return (0m, 0m, marketPrice.Value);

            decimal takingCost = informants.Sum(b => b.volume * b.price);

            return (takingVolume, takingCost / takingVolume, marketPrice.Value);
        }

        else
        {
            // With no cap, or a cap of zero or less, all remaining lots are averaged, each
            // weighted by its volume.
            decimal totalCost = inventory.Sum(b => b.Volume * b.Price);

            return (stakedAmount, totalCost / stakedAmount, marketPrice.Value);
        }
    }
}
