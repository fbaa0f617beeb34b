/*
 * Loads Bitget spot and futures balances into the shared Assets collection, keyed by exchange,
 * account type and asset name. Each loader passes its results through ExchangeException before
 * reading data. BTC and USDT are always kept, and other assets only when something is available.
 */
using Bitget.Net.Enums;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BitgetSub;

/// <summary>
/// 비트겟 거래 서비스
/// </summary>
public sealed partial class BitgetTradeSubService
	: TradeSubServiceBase
{
	/// <summary>
	/// 현물 자산 조회
	/// </summary>
	private async Task LoadSpotBalance()
	{
		var spotBalanceResult = await _bitgetRestClient.SpotApiV2.Account.GetSpotBalancesAsync();

		ExchangeException.ThrowIfNotSuccess(
			spotBalanceResult
			);

		// WalletBalance adds locked and frozen funds to the available amount: 1 available, 0.5
		// locked and 0.2 frozen give 1.7. UnrealizedPnl is set to 0 for spot.
		var assets = spotBalanceResult.Data
			.Where(x =>
				Str.Equals(x.Asset, Localize.BTC) ||
				Str.Equals(x.Asset, Localize.USDT) ||
				x.Available != 0)
			.ToDictionary(
				x => new AssetKey(CommonExchangeType.Bitget, CommonAccountType.Spot, x.Asset),
				x => new Asset
				{
					ExchangeType = CommonExchangeType.Bitget,
					AccountType = CommonAccountType.Spot,
					AssetName = x.Asset,
					AvailableBalance = x.Available,
					UnrealizedPnl = 0,
					WalletBalance = x.Available + x.Locked + x.Frozen
				});

		foreach (var (key, value) in assets)
			Assets.Add(key, value);
	}

	/// <summary>
	/// 선물 자산 조회
	/// </summary>
	private async Task LoadFuturesBalance()
	{
		// USDT-margined and coin-margined futures balances are requested one after the other and
		// merged before filtering.
		var futuresBalanceResult = await _bitgetRestClient.FuturesApiV2.Account
			.GetBalancesAsync(BitgetProductTypeV2.UsdtFutures);

		var futuresCoinBalanceResult = await _bitgetRestClient.FuturesApiV2.Account
			.GetBalancesAsync(BitgetProductTypeV2.CoinFutures);

		ExchangeException.ThrowIfAnyNotSuccess(
			[futuresBalanceResult,
			futuresCoinBalanceResult]);

		// ToDictionary needs each margin asset only once across both responses, since a repeated
		// key throws ArgumentException. Futures WalletBalance is available plus locked only.
		var assets = futuresBalanceResult.Data
			.Concat(futuresCoinBalanceResult.Data)
			.Where(x =>
				Str.Equals(x.MarginAsset, Localize.BTC) ||
				Str.Equals(x.MarginAsset, Localize.USDT) ||
				x.Available != 0)
			.ToDictionary(
				x => new AssetKey(CommonExchangeType.Bitget, CommonAccountType.Futures, x.MarginAsset),
				x => new Asset
				{
					ExchangeType = CommonExchangeType.Bitget,
					AccountType = CommonAccountType.Futures,
					AssetName = x.MarginAsset,
					AvailableBalance = x.Available,
					UnrealizedPnl = 0,
					WalletBalance = x.Available + x.Locked
				});

		foreach (var (key, value) in assets)
			Assets.Add(key, value);
	}
}
