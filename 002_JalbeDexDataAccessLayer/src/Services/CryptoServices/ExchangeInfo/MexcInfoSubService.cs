/*
 * Maps MEXC spot and futures exchange metadata into the shared CurrencyPair model on top of the
 * common sub-service base. The constructor takes a REST client from ECC, and
 * BuildInitializationTasks issues one spot exchange-info request and one futures symbols request.
 * MapSpot and MapFutures then convert those responses into pair lists for the base class.
 */
using CryptoExchange.Net.Objects;
using Microsoft.Extensions.Logging;
using Mexc.Net.Interfaces.Clients;
using Mexc.Net.Objects.Models.Futures;
using Mexc.Net.Objects.Models.Spot;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings.MexcMap;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

public sealed class MexcInfoSubService : ExchangeInfoSubServiceBase<MexcExchangeInfo, MexcContract[]>
{
	private readonly IMexcRestClient _api;

	public override CommonExchangeType ExchangeType => CommonExchangeType.Mexc;

	public override string AlternativeFeeAsset => "mx";

	public override string MainStableCoin => "usdt";

	public MexcInfoSubService(
		ExchangeAvailabilityService availability,
		ECC ecc,
		ILogger<MexcInfoSubService> logger)
		: base(availability, logger)
	{
		var (api, _) = ecc.Mexc(ExchangeClientVariant.ExchangeInfo, null);
		_api = api;
	}

	/// <summary>
	/// The futures side is passed as a list holding a single request. MapFutures flattens whatever
	/// arrays come back into one sequence.
	/// </summary>
	protected override ExchangeInfoInitializationTasks<MexcExchangeInfo, MexcContract[]> BuildInitializationTasks(CancellationToken ct) =>
		new(
			_api.SpotApi.ExchangeData.GetExchangeInfoAsync(ct: ct),
			[_api.FuturesApi.ExchangeData.GetSymbolsAsync(ct)],
			null);

	/// <summary>
	/// Spot lot and notional limits are set to 0. Step and tick come from the precision counts: a
	/// base precision of 3 gives a step of 0.001, and a quote precision of 4 gives a tick of
	/// 0.0001.
	/// </summary>
	protected override List<CurrencyPair> MapSpot(MexcExchangeInfo data) =>
		[.. data.Symbols.Select(symbolInfo => new CurrencyPair
		{
			Symbol = symbolInfo.Name,
			BaseAsset = symbolInfo.BaseAsset,
			QuoteAsset = symbolInfo.QuoteAsset,
			Status = MexcTradeMapper.ToCommon(symbolInfo.Status),
			ExchangeType = CommonExchangeType.Mexc,
			MarketType = MarketType.Spot,
			MinLotFilter = 0,
			MaxLotFilter = 0,
			LotQuantityPrecision = symbolInfo.BaseAssetPrecision,
			LotQuantityStep = (decimal)Math.Pow(10, -symbolInfo.BaseAssetPrecision),
			QuoteQuantityPrecision = TradeUtilities.GetEffectiveDecimalPlaces(symbolInfo.QuoteQuantityPrecisionMarket),
			MinNotional = 0,
			TickSize = (decimal)Math.Pow(10, -symbolInfo.QuoteAssetPrecision)
		})];

	/// <summary>
	/// Futures entries take their limits straight from the contract, and the tick is PriceUnit. The
	/// precision counts are derived from the scale values with GetEffectiveDecimalPlaces.
	/// </summary>
	protected override List<CurrencyPair> MapFutures(List<MexcContract[]> data) =>
		[.. data.SelectMany(responseList => responseList).Select(symbolInfo => new CurrencyPair
		{
			Symbol = symbolInfo.Symbol,
			BaseAsset = symbolInfo.BaseAsset,
			QuoteAsset = symbolInfo.QuoteAsset,
			DisplaySymbol = MapDisplaySymbol(symbolInfo.DisplayName),
			Status = MexcTradeMapper.ToCommon(symbolInfo.ContractStatus),
			ExchangeType = CommonExchangeType.Mexc,
			MarketType = MarketType.Futures,
			MinLotFilter = symbolInfo.MinQuantity,
			MaxLotFilter = symbolInfo.MaxQuantity,
			LotQuantityPrecision = TradeUtilities.GetEffectiveDecimalPlaces(symbolInfo.QuantityScale),
			LotQuantityStep = symbolInfo.QuantityScale,
			QuoteQuantityPrecision = TradeUtilities.GetEffectiveDecimalPlaces(symbolInfo.PriceScale),
			MinNotional = 0,
			TickSize = symbolInfo.PriceUnit,
			ContractMultiplier = symbolInfo.ContractSize
		})];

	/// <summary>
	/// For "X(ABC)_USDT", the name first becomes "X(ABC)usdt". USDT is then found at index 6, so
	/// the asset is "X(ABC)", the bracketed part "ABC" is kept, and the result is "ABCUSDT".
	/// </summary>
	private static string MapDisplaySymbol(string displayName)
	{
		var symbolName = displayName.Replace("_USDT", "usdt");
		var usdtIndex = symbolName.IndexOf("USDT", StringComparison.OrdinalIgnoreCase);
		// A name with no USDT in it, in any casing, is returned with only the "_USDT" replacement
		// applied.
		if (usdtIndex < 0)
			return symbolName;

		var asset = symbolName[..usdtIndex];
		var parenthesisIndex = asset.IndexOf('(');
		var closingParenthesisIndex = asset.IndexOf(')');

		if (parenthesisIndex >= 0 && closingParenthesisIndex > parenthesisIndex)
			asset = asset.Substring(parenthesisIndex + 1, closingParenthesisIndex - parenthesisIndex - 1);

		return asset + "USDT";
	}
}
