/*
 * Estimates a spot holding on the Aster exchange by replaying the account's recent trade fills.
 * Inject stores a REST client from ECC and then hands off to the base class's InjectSpotPositions
 * for the spot account. ReconstructSpotPositionAsync reads that stored client, so it depends on
 * Inject having run first. It turns buys into cost lots, consumes those lots first-in-first-out on
 * sells, and returns the remaining volume, the weighted average entry price and the latest price.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions.SubServices;

/// <summary>
/// Aster 현물 포지션 서브 서비스
/// </summary>
public class AsterSpotPositionsSubService(
    ExchangeInfoService exchangeInfoService,
    TradingInformationContainer tradingInformationContainer,
    ECC ecc)
    : SpotPositionsSubServiceBase(
        CommonExchangeType.Aster,
        exchangeInfoService,
        tradingInformationContainer,
        ecc)
{
    /// <summary>
    /// Stays null until Inject assigns it. ReconstructSpotPositionAsync dereferences it with the
    /// null-forgiving operator.
    /// </summary>
    private Aster.Net.Clients.AsterRestClient? _restClient;

    public override async Task<IReadOnlyDictionary<CurrencyPair, Position>> Inject(
        ApiKeyConfigurationModel apiKey,
        CancellationToken ct)
    {
        // The second client in the tuple is discarded, because only REST calls are made here.
        var (restClient, _) = ECC.Aster(Provider.ExchangeClientVariant.ApiKey, apiKey.Environment);
        this._restClient = restClient;
        return await InjectSpotPositions(
            [CommonAccountType.Spot],
            ct);
    }

    protected override async Task<(decimal amountToReconstruct, decimal averageEntryPrice, decimal latestMatchingOrderPrice)> ReconstructSpotPositionAsync(
        string baseAsset,
        decimal? maxBaseAmountToReconstruct,
        CancellationToken ct)
    {
        // Returns all zeros when no pair is found or the price lookup fails. After a price is
        // known, every later early return still carries that price.
        var currencyPair = GetPrioritizedCurrencyPair(baseAsset);
        if (currencyPair is null)
            return (0m, 0m, 0m);

        // 1. 마지막 가격 조회
        var priceResult = await _restClient!.SpotApi.ExchangeData.GetPriceAsync(currencyPair.Symbol, ct);
        if (!priceResult.Success)
            return (0m, 0m, 0m);
        var lastPrice = priceResult.Data.Price;

        // 2. 거래 내역 조회 (Lot 기반 원가 계산)
        var tradesResult = await _restClient.SpotApi.Trading.GetUserTradesAsync(
            symbol: currencyPair.Symbol,
            endTime: DateTime.UtcNow,
            limit: 50,
            ct: ct);

        if (!tradesResult.Success)
            return (0m, 0m, lastPrice);

        // At most 50 fills are replayed, so any holding bought before them has no lot and is not
        // counted.
        var totalAssetLots = new List<Lot>();

        // Fills are sorted oldest first so that sells consume lots in the order they were bought.
        foreach (var trade in tradesResult.Data.OrderBy(x => x.Timestamp))
        {
            if (trade.Buyer)
            {
                // 매수: 실제 수량 계산
                var actualBaseAmount = trade.Quantity;
                var actualQuoteAmount = trade.Price * trade.Quantity;

                var feeAsset = trade.FeeAsset;
                // A fee paid in the base asset lowers the received volume, and one paid in the
                // quote asset raises the cost; a fee in any other asset is ignored. For example,
                // buying 2 at 10 with a 0.01 base fee gives a lot of 1.99 at 20 / 1.99 ≈ 10.05.
                if (!string.IsNullOrEmpty(feeAsset))
                {
                    if (Str.Equals(feeAsset, currencyPair.BaseAsset))
                        actualBaseAmount -= Math.Abs(trade.Fee);
                    else if (Str.Equals(feeAsset, currencyPair.QuoteAsset))
                        actualQuoteAmount += Math.Abs(trade.Fee);
                }

                // Skips a buy whose fee consumes the whole quantity, which also avoids dividing by
                // zero.
                if (actualBaseAmount <= 0)
                    continue;
                totalAssetLots.Add(new Lot(trade.Timestamp, actualQuoteAmount / actualBaseAmount, actualBaseAmount));
            }
            else
            {
                // 매도 처리 (선입선출)
                var sellAmount = trade.Quantity;
                // Any sell quantity beyond the open lots is simply dropped.
                for (var i = 0; i < totalAssetLots.Count && sellAmount > 0; i++)
                {
                    var used = Math.Min(totalAssetLots[i].Volume, sellAmount);
                    totalAssetLots[i].Volume -= used;
                    sellAmount -= used;
                }

                // Removes emptied lots so that later sells and the totals ignore them.
                totalAssetLots.RemoveAll(x => x.Volume <= 0);
            }
        }

        var totalVolume = totalAssetLots.Sum(x => x.Volume);
        if (totalVolume <= 0)
            return (0m, 0m, lastPrice);

        // 3. 상한선이 있는 경우 (수동 매수 재구성) - 최신 Lot부터 타겟 수량만큼 역산
        if (maxBaseAmountToReconstruct is > 0)
        {
            var targetRemaining = maxBaseAmountToReconstruct.Value;
            var recentLots = new List<(decimal Volume, decimal Price)>();

            // Takes lots newest first until the cap is met, cutting the last lot short. For
            // example, with a cap of 3 and lots of 2@12 then 5@10, it takes 2@12 and 1@10, for an
            // average of 34 / 3 ≈ 11.33.
            foreach (var lot in totalAssetLots.OrderByDescending(x => x.Timestamp))
            {
                if (targetRemaining <= 0)
                    break;
                var lotVolume = lot.Volume;
                if (lotVolume <= targetRemaining)
                {
                    recentLots.Add((lot.Volume, lot.Price));
                    targetRemaining -= lotVolume;
                }
                else
                {
                    var partialVolume = targetRemaining;
                    recentLots.Add((partialVolume, lot.Price));
                    targetRemaining = 0;
                }
            }

            var targetVolume = recentLots.Sum(x => x.Volume);
            if (targetVolume <= 0)
                return (0m, 0m, lastPrice);

            var targetCost = recentLots.Sum(x => x.Volume * x.Price);
            return (targetVolume, targetCost / targetVolume, lastPrice);
        }

        // 4. 전체 재구성
        var totalCost = totalAssetLots.Sum(x => x.Volume * x.Price);
        // Gives the volume-weighted average cost over all remaining lots.
        return (totalVolume, totalCost / totalVolume, lastPrice);
    }
}
