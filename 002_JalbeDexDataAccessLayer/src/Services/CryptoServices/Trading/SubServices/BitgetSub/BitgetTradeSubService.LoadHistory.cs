/*
 * Loads the account's open Bitget positions, turns each into a common Position tied to its futures
 * currency pair, adds them to the shared Positions collection and starts price updates for each
 * pair that holds one.
 */
using Bitget.Net.Enums;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings.BitgetMap;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BitgetSub;

/// <summary>
/// 비트겟 거래 서비스
/// </summary>
public sealed partial class BitgetTradeSubService
	: TradeSubServiceBase
{
	/// <summary>
	/// 포지션 목록 조회
	/// </summary>
	private async Task LoadPositionList()
	{
		var allExchangeCurrencyPairs = ExchangeInfoService
			.GetAllCurrencyPairs(ExchangeType);

		// Only the USDT-margined product type is queried, with Localize.BTC as the second
		// argument, and the result goes through ExchangeException before Data is read.
		var positionResult = await _bitgetRestClient.FuturesApiV2.Trading
			.GetPositionsAsync(BitgetProductTypeV2.UsdtFutures, Localize.BTC);

		ExchangeException.ThrowIfNotSuccess(positionResult);

		// A null list counts as empty, while a symbol with no futures pair throws
		// InvalidOperationException and nothing from this load is added.
		var positions = (positionResult.Data ?? [])
			.GroupBy(x => allExchangeCurrencyPairs
				.FirstOrDefault(y =>
					y.MarketType == MarketType.Futures &&
					Str.Equals(y.Symbol, x.Symbol))
				?? throw new InvalidOperationException())
			.ToDictionary(
				x => x.Key,
				x => new EnhancedObservableCollection<Position>(
					x.Select(y =>
						BitgetTradeMapper.ToCommon(x.Key, y))));

		foreach (var (key, value) in positions)
		{
			Positions.AddRange(value);
			PriceUpdater.BeginUpdatingAsync(key);
		}
	}
}
