/*
 * Rebuilds KuCoin spot holdings from the user's own recent fills. Inject creates an API-key rest
 * client for the key's environment and stores it in a field. It then runs the base class's spot
 * injection for the Spot account only. ReconstructSpotPositionAsync reads that stored client, so
 * Inject must run before it. Reconstruction replays fills oldest first into lots, then turns the
 * remaining lots into a held volume and a volume-weighted entry price, optionally capped to the
 * most recent lots.
 */
using CryptoExchange.Net.Interfaces;
using CryptoExchange.Net.Objects;
using Kucoin.Net.Clients;
using Kucoin.Net.Enums;
using Kucoin.Net.Interfaces.Clients;
using Kucoin.Net.Objects.Models;
using Kucoin.Net.Objects.Models.Spot;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions.SubServices;

/// <summary>
/// 쿠코인 현물 포지션 동기화를 담당하는 서브 서비스입니다.
/// </summary>
public class KucoinSpotPositionsSubService(ExchangeInfoService exchangeInfoService, TradingInformationContainer tradingInformationContainer, ECC ecc) : SpotPositionsSubServiceBase(CommonExchangeType.Kucoin, exchangeInfoService, tradingInformationContainer, ecc)
{
    /// <summary>
    /// Set by Inject; null until then, and shared by every later reconstruction call on this
    /// instance.
    /// </summary>
    private IKucoinRestClient _defaultRestClient = null;

    /// <inheritdoc />
    public override async Task<IReadOnlyDictionary<CurrencyPair, Position>> Inject(ApiKeyConfigurationModel apiKeyConfigurationModel, CancellationToken ct)
    {
        var (restClient, socketClient) = ECC.Kucoin(ExchangeClientVariant.ApiKey, apiKeyConfigurationModel.Environment);
        
        _defaultRestClient = restClient;
        return await InjectSpotPositions(new() { CommonAccountType.Spot }, ct);
    }

    /// <inheritdoc />
    protected override async Task<(decimal amountToReconstruct, decimal averageEntryPrice, decimal latestMatchingOrderPrice)> ReconstructSpotPositionAsync(string baseAsset, decimal? maxBaseAmountToReconstruct, CancellationToken ct)
    {
        var cp = GetPrioritizedCurrencyPair(baseAsset);
        // The tuple is (amount, average entry price, current price); all zeros means the pair,
        // ticker or last price could not be resolved.
        if (cp == null) return (0, 0, 0);

        // 1. 현재 시세 가져오기
        var tickerResult = await _defaultRestClient.SpotApi.ExchangeData.GetTickerAsync(cp.Symbol, ct);
        if (!tickerResult.Success) return (0, 0, 0);
        decimal? currentPrice = tickerResult.Data.LastPrice;
        if (!currentPrice.HasValue) return (0, 0, 0);
        
        // 현재 시각까지의 최근 현물 체결 내역 조회 (최대 50건)
        var trades = await _defaultRestClient.SpotApi.Trading.GetUserTradesAsync(cp.Symbol, null, null, null, DateTime.UtcNow, null, TradeType.SpotTrade, null, 50, ct);
        // From here on the third element is the ticker's last price, even when no position is
        // found.
        if (!trades.Success) return (0, 0, currentPrice.Value);

        var lots = new List<Lot>();
        // Replay at most 50 fills up to now in time order. Fills older than that window are never
        // seen.
        foreach (var t in trades.Data.Items.OrderBy(x => x.Timestamp))
        {
            if (t.Side == OrderSide.Buy)
            {
                decimal qty = t.Quantity;
                decimal quoteUsed = t.Price * t.Quantity;
                
                // A base-asset fee shrinks the quantity received, and a quote-asset fee raises the
                // cost. For example, a buy of 2 at 100 with a fee of 0.02 in base makes a lot of
                // 1.98 priced at 200/1.98 ≈ 101.01.
                if (!string.IsNullOrEmpty(t.FeeAsset))
                {
                    if (Str.Equals(t.FeeAsset, cp.BaseAsset)) qty -= Math.Abs(t.Fee);
                    else if (Str.Equals(t.FeeAsset, cp.QuoteAsset)) quoteUsed += Math.Abs(t.Fee);
                }
                if (qty > 0) lots.Add(new Lot(t.Timestamp, quoteUsed / qty, qty));
            }
            else
            {
                // Sells consume lots first-in first-out. Any sell quantity beyond the lots held is
                // dropped.
                decimal rem = t.Quantity;
                for (int i = 0; i < lots.Count && rem > 0; i++)
                {
                    var agg = Math.Min(lots[i].Volume, rem);
                    lots[i].Volume -= agg; rem -= agg;
                }
                lots.RemoveAll(x => x.Volume <= 0);
            }
        }

        decimal totalVol = lots.Sum(x => x.Volume);
        
        // 실제 보유량이 0 이하이면 포지션 없는 것으로 판단
        if (totalVol <= 0) return (0, 0, currentPrice.Value);

        // 현재 잔고보다 초과하는 양 처리 (잉여 물량 포함 여부)
        if (maxBaseAmountToReconstruct.HasValue && maxBaseAmountToReconstruct.Value > 0)
        {
            decimal targetVol = maxBaseAmountToReconstruct.Value;
            var used = new List<(decimal qty, decimal price)>();
            // The cap is filled from the newest lots backward. With lots 2@100 (older) and 1@120
            // (newer) and a cap of 2, it uses 1@120 plus 1@100, for an average of 110.
            foreach (var l in lots.OrderByDescending(x => x.Timestamp))
            {
                if (targetVol <= 0) break;
                decimal q = l.Volume;
                if (q <= targetVol) { used.Add((l.Volume, l.Price)); targetVol -= q; }
                else { decimal partial = targetVol; used.Add((partial, l.Price)); targetVol = 0; }
            }
            decimal dynVol = used.Sum(x => x.qty);
            if (dynVol <= 0) return (0, 0, currentPrice.Value);
            decimal dynCost = used.Sum(x => x.qty * x.price);
            return (dynVol, dynCost / dynVol, currentPrice.Value);
        }

        // Without a cap, the average is the volume-weighted price of all remaining lots.
        decimal fullCost = lots.Sum(x => x.Volume * x.Price);
        return (totalVol, fullCost / totalVol, currentPrice.Value);
    }
}
