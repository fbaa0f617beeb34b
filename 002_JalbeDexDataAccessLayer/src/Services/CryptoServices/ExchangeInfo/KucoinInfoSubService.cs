/*
 * Builds KuCoin's spot and futures market lists as CurrencyPair records. BuildInitializationTasks
 * issues the spot and futures symbol requests through the ExchangeInfo REST client. MapSpot and
 * MapFutures then convert the returned arrays, flattening the futures list first. KuCoin reports
 * increments rather than decimal counts, so each precision is computed from its increment.
 */
using CryptoExchange.Net.Objects;
using Kucoin.Net.Clients;
using Kucoin.Net.Enums;
using Kucoin.Net.Interfaces.Clients;
using Kucoin.Net.Objects.Models.Futures;
using Kucoin.Net.Objects.Models.Spot;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

public sealed class KucoinInfoSubService : ExchangeInfoSubServiceBase<KucoinSymbol[], KucoinContract[]>
{
	private readonly IKucoinRestClient restClient;

	public override CommonExchangeType ExchangeType => CommonExchangeType.Kucoin;

	public override string AlternativeFeeAsset => "KCS";

	public override string MainStableCoin => "USDT";

	public KucoinInfoSubService(ExchangeAvailabilityService availability, ECC ecc, ILogger<KucoinInfoSubService> logger)
		: base(availability, logger)
	{
		(restClient, _) = ecc.Kucoin(ExchangeClientVariant.ExchangeInfo, null);
	}

	protected override ExchangeInfoInitializationTasks<KucoinSymbol[], KucoinContract[]> BuildInitializationTasks(CancellationToken ct)
	{
		var spot = restClient.SpotApi.ExchangeData.GetSymbolsAsync(null, ct);
		// As on other exchanges, the single futures call is wrapped in a one-element list, and
		// MapFutures flattens it with SelectMany.
		var futuresTasks = new List<Task<WebCallResult<KucoinContract[]>>>(1)
		{
			restClient.FuturesApi.ExchangeData.GetSymbolsAsync(ct)
		};

		return new ExchangeInfoInitializationTasks<KucoinSymbol[], KucoinContract[]>(spot, futuresTasks, null);
	}

	protected override List<CurrencyPair> MapSpot(KucoinSymbol[] data)
	{
		return data.Select(s =>
		{
			// Every spot symbol is marked Trading whatever the exchange reports. Each precision is
			// the decimal-place count of its increment, so a BaseIncrement of 0.0001 gives a
			// LotQuantityPrecision of 4.
			var pair = new CurrencyPair
			{
				Symbol = s.Symbol,
				Status = CommonSymbolStatus.Trading,
				BaseAsset = s.BaseAsset,
				QuoteAsset = s.QuoteAsset,
				ExchangeType = CommonExchangeType.Kucoin,
				MarketType = MarketType.Spot,
				MinLotFilter = s.BaseMinQuantity,
				MaxLotFilter = s.BaseMaxQuantity,
				LotQuantityPrecision = TradeUtilities.GetDecimalPlaces(s.BaseIncrement),
				QuoteQuantityPrecision = TradeUtilities.GetDecimalPlaces(s.QuoteIncrement),
				MinNotional = s.QuoteMinQuantity,
				LotQuantityStep = s.BaseIncrement,
				TickSize = s.PriceIncrement,
				Fee = new(s.FeeAsset)
			};

			return pair;
		}).ToList();
	}

	protected override List<CurrencyPair> MapFutures(List<KucoinContract[]> data)
	{
		return data.SelectMany(x => x).Select(fut =>
		{
			// Futures contracts are also all marked Trading, and the lot step and its precision
			// both come from LotSize.
			var pair = new CurrencyPair
			{
				Symbol = fut.Symbol,
				Status = CommonSymbolStatus.Trading,
				BaseAsset = fut.BaseAsset,
				QuoteAsset = fut.QuoteAsset,
				ExchangeType = ExchangeType,
				MarketType = MarketType.Futures,
				LotQuantityPrecision = TradeUtilities.GetDecimalPlaces(fut.LotSize),
				TickSize = fut.TickSize,
				LotQuantityStep = fut.LotSize,
				ContractMultiplier = fut.Multiplier,
				MaxLeverage = fut.MaxLeverage > 0 ? (int)fut.MaxLeverage : 125
			};

			return pair;
		}).ToList();
	}
}
