/*
 * Rebuilds a Gate spot holding for one base asset from the account's recent trades and returns the
 * held volume, the average entry price and the last traded price. Inject creates an API-key client
 * for the configured environment and stores it in a field. It then passes the spot account type to
 * the base class's InjectSpotPositions. The reconstruction override reads that stored client
 * through a null-forgiving access, so it assumes Inject has already set it. Buys become lots in
 * time order, and each sell uses up the oldest lots first.
 */
using CryptoExchange.Net.Objects;
using GateIo.Net.Objects.Models;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonExchangeType = JalbeDex.ApplicationCore.Primitives.Enums.Trade.CommonExchangeType;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions.SubServices;

public class GateSpotPositionsSubService
	: SpotPositionsSubServiceBase
{
	/// <summary>
	/// Null until Inject assigns it, and each later Inject call replaces it on the same instance.
	/// </summary>
	private GateIo.Net.Interfaces.Clients.IGateIoRestClient? _client;

	public GateSpotPositionsSubService(
		JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common.ExchangeInfoService exchangeInfoService,
		TradingInformationContainer tradingInformationContainer,
		ECC ecc
	) : base(CommonExchangeType.Gate, exchangeInfoService, tradingInformationContainer, ecc)
	{
		_client = default;
	}

	public override async Task<IReadOnlyDictionary<CurrencyPair, Position>> Inject(
		ApiKeyConfigurationModel apiKeyConfigurationModel,
		CancellationToken ct
	){
		var (client, _) =
			ECC.Gate(
				JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientVariant.ApiKey,
				apiKeyConfigurationModel.Environment
			);

		_client = client;

		return
			await InjectSpotPositions(
				[ApplicationCore.Primitives.Enums.Trade.CommonAccountType.Spot],
ct);
	}

	/// <summary>
	/// Returns (volume, average price, last price). All zeros mean no position or no price. Once
	/// the ticker has succeeded, the last price is kept even when no volume remains.
	/// </summary>
	protected override async Task<(decimal, decimal, decimal)>
	ReconstructSpotPositionAsync(
		string baseAsset,
		decimal? maxBaseAmountToReconstruct,
		CancellationToken ct
	){
		var prioritizedPair = GetPrioritizedCurrencyPair(baseAsset);
		if (prioritizedPair is null)
			return (0, 0, 0);

		var tickerResult =
			await _client!
				.SpotApi
				.ExchangeData
				.GetTickersAsync(prioritizedPair.Symbol, ct: ct);

		if (tickerResult.Success == false)
			return (0, 0, 0);

		var lastPriceGetTake = tickerResult.Data.FirstOrDefault()?.LastPrice;
		if (lastPriceGetTake == null)
			return (0, 0, 0);

		// At most 50 trades ending now are requested, so buys older than that window cannot feed
		// any lot.
		var userTradesResult =
			await _client
				.SpotApi
				.Trading
				.GetUserTradesAsync(
					prioritizedPair.Symbol,
					endTime: DateTime.UtcNow,
					limit: 50,
					ct: ct);

		if (userTradesResult.Success == false)
			return (0, 0, lastPriceGetTake.Value);

		var lots = new List<Lot>();

		foreach (var trade in userTradesResult.Data.OrderBy(x => x.CreateTime))
		{
		    if (trade.Side == GateIo.Net.Enums.OrderSide.Buy)
		    {
		        var buyQuantity = trade.Quantity;
		        // A fee in the base asset shrinks the received quantity, and a fee in the quote
		        // asset raises the cost, so each lot price includes fees. Example: buying 2 at 10
		        // with a 0.5 quote fee gives a cost of 20.5 and a lot price of 10.25.
		        var cost = trade.Price * trade.Quantity;

		        if (string.IsNullOrEmpty(trade.FeeAsset) == false)
		        {
		            if (Str.Equals(trade.FeeAsset, prioritizedPair.BaseAsset))
		            {
		                buyQuantity -= Math.Abs(trade.Fee);
		            }
		            else if (Str.Equals(trade.FeeAsset, prioritizedPair.QuoteAsset))
		            {
		                cost += Math.Abs(trade.Fee);
		            }
		        }

		        // Skips buys whose fee took up the whole quantity, which also keeps cost /
		        // buyQuantity from dividing by zero.
		        if (buyQuantity <= 0)
		            continue;

		        lots.Add(
					new Lot(
						trade.CreateTime,
						cost / buyQuantity,
						buyQuantity
					)
				);
		        continue;
		    }
		    // Any side other than Buy reduces the lots from the oldest onward. When a sell is
		    // larger than the held volume, the lots are simply emptied and the rest of the sell is
		    // dropped.
		    var toReduce = trade.Quantity;

		    for (int i = 0; i < lots.Count && toReduce > 0; i++)
		    {
		        var take = Math.Min(lots[i].Volume, toReduce);
		        lots[i].Volume -= take;
		        toReduce -= take;
		    }

		    lots.RemoveAll(x => x.Volume <= 0);
		}

		var remainingVolume = lots.Sum(x => x.Volume);

		if (remainingVolume <= 0)
		    return (0, 0, lastPriceGetTake.Value);

		// With a positive cap, volume is taken from the newest lots first. Example: lots 3@10
		// (older) and 2@12 (newer) with a cap of 4 give 2@12 + 2@10, so the volume is 4 and the
		// average is 44/4 = 11.
		if (
			maxBaseAmountToReconstruct.HasValue &&
			maxBaseAmountToReconstruct.Value > 0
		){
		    var remainingLimit = maxBaseAmountToReconstruct.Value;
		    var limitedLots = new List<(decimal Volume, decimal Price)>();

		    foreach (var lot in lots
							.OrderByDescending(x => x.Timestamp))
		    {
		        if (remainingLimit <= 0)
		            break;

		        var take = lot.Volume;
		        if (take <= remainingLimit)
		        {
		            limitedLots.Add((lot.Volume, lot.Price));
		            remainingLimit -= take;
		            continue;
		        }

		        var partial = remainingLimit;
		        limitedLots.Add((partial, lot.Price));
		        remainingLimit = 0;
		    }

		    var collectVolume = limitedLots.Sum(x => x.Volume);
		    if (collectVolume <= 0)
		        return (0, 0, lastPriceGetTake.Value);

		    var collectCost = limitedLots.Sum(x => x.Volume * x.Price);
		    return (
		        collectVolume,
		        collectCost / collectVolume,
				lastPriceGetTake.Value
			);
		}

		// With no cap, the price is the volume-weighted average over every remaining lot.
		var totalCost = lots.Sum(x => x.Volume * x.Price);
		return (
			remainingVolume,
			totalCost / remainingVolume,
			lastPriceGetTake.Value
		);
	}
}
