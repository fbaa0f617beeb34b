/*
 * Fetches Kraken's spot and futures symbol lists through a REST client and turns each market into
 * the shared CurrencyPair model. BuildInitializationTasks starts one spot request and one futures
 * request and returns them as tasks. MapSpot and MapFutures are the overrides that receive those
 * results: a dictionary of spot symbols and a list of futures arrays. Both mappers derive tick
 * size, lot step and precision, and use fixed defaults wherever Kraken leaves a field null.
 */
using CryptoExchange.Net.Objects;
using Kraken.Net.Clients;
using Kraken.Net.Enums;
using Kraken.Net.Interfaces.Clients;
using Kraken.Net.Objects.Models;
using Kraken.Net.Objects.Models.Futures;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

public sealed class KrakenInfoSubService : ExchangeInfoSubServiceBase<Dictionary<string, KrakenSymbol>, KrakenFuturesSymbol[]>
{
	private readonly IKrakenRestClient restClient;

	public override CommonExchangeType ExchangeType => CommonExchangeType.Kraken;

	public override string AlternativeFeeAsset => "USDT";

	public override string MainStableCoin => "USDT";

	public KrakenInfoSubService(ExchangeAvailabilityService availability, ECC ecc, ILogger<KrakenInfoSubService> logger)
		: base(availability, logger)
	{
		(restClient, _) = ecc.Kraken(ExchangeClientVariant.ExchangeInfo, null);
	}

	protected override ExchangeInfoInitializationTasks<Dictionary<string, KrakenSymbol>, KrakenFuturesSymbol[]> BuildInitializationTasks(CancellationToken ct)
	{
		var spot = restClient.SpotApi.ExchangeData.GetSymbolsAsync(ct: ct);
		// The futures request goes into a list with capacity one because the task type expects a
		// list; MapFutures flattens that list again with SelectMany.
		var futuresTasks = new List<Task<WebCallResult<KrakenFuturesSymbol[]>>>(1)
		{
			restClient.FuturesApi.ExchangeData.GetSymbolsAsync(ct)
		};

		return new ExchangeInfoInitializationTasks<Dictionary<string, KrakenSymbol>, KrakenFuturesSymbol[]>(spot, futuresTasks, null);
	}

	protected override List<CurrencyPair> MapSpot(Dictionary<string, KrakenSymbol> data)
	{
		// Kraken's spot data is keyed by symbol, so the pair's Symbol comes from the dictionary
		// key rather than from a field of the value.
		return data.Select(entry =>
		{
			string symbol = entry.Key;
			var pair = entry.Value;

			// An explicit TickSize wins; only when it is null is the tick derived from the price
			// decimal count.
			decimal tickSize = pair.TickSize ?? TradeUtilities.GetTickSizeByPrecision(pair.PriceDecimals);
			decimal stepSize = TradeUtilities.GetTickSizeByPrecision(pair.LotDecimals);

			// A null MinValue becomes a MinNotional of 0; the spot status goes through TradeMapper
			// rather than being fixed.
			var c = new CurrencyPair
			{
				Symbol = symbol,
				Status = TradeMapper.ToCommon(pair.Status),
				BaseAsset = pair.BaseAsset,
				QuoteAsset = pair.QuoteAsset,
				ExchangeType = ExchangeType,
				MarketType = MarketType.Spot,
				MinLotFilter = pair.OrderMin,
				MinNotional = pair.MinValue ?? 0m,
				LotQuantityPrecision = pair.LotDecimals,
				LotQuantityStep = stepSize,
				TickSize = tickSize
			};

			return c;
		}).ToList();
	}

	protected override List<CurrencyPair> MapFutures(List<KrakenFuturesSymbol[]> data)
	{
		// Markets of type FX are dropped, and so is any contract that has a LastTradingTime, which
		// leaves only contracts without an expiry.
		return data.SelectMany(x => x)
			.Where(fut => fut.Type != SymbolType.FX)
			.Where(fut => !fut.LastTradingTime.HasValue)
			.Select(fut =>
			{
				// A missing futures tick size becomes 0 rather than being derived from a
				// precision.
				decimal tickSize = fut.TickSize ?? 0m;
				// Trade precision is a decimal-place count, so 3 gives a lot step of 0.001.
				int stepSizePrecision = (int)(fut.ContractValueTradePrecision ?? 0m);
				// When the precision is null, both the precision and the step are set to 0 and the
				// helper is never called. The cast truncates, so 3.0 becomes 3.
				decimal contractSizeStep = fut.ContractValueTradePrecision.HasValue ? TradeUtilities.GetTickSizeByPrecision(stepSizePrecision) : 0m;

				// Status follows the Tradeable flag, and a null ContractSize gives a multiplier of
				// 1. MinLotFilter and MinNotional are not set for futures.
				var c = new CurrencyPair
				{
					Symbol = fut.Symbol,
					Status = fut.Tradeable ? CommonSymbolStatus.Trading : CommonSymbolStatus.NotTrading,
					BaseAsset = fut.BaseAsset,
					QuoteAsset = fut.QuoteAsset,
					ExchangeType = ExchangeType,
					MarketType = MarketType.Futures,
					LotQuantityPrecision = stepSizePrecision,
					LotQuantityStep = contractSizeStep,
					TickSize = tickSize,
					ContractMultiplier = fut.ContractSize ?? 1m
				};

				return c;
			}).ToList();
	}
}
