/*
 * Serves HyperLiquid as a spot-positions sub-service that never reports a position. Inject returns
 * an empty frozen dictionary without creating a client or calling InjectSpotPositions, and
 * reconstruction always returns zero volume, zero price and zero last price.
 */
using CryptoExchange.Net.Objects;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CommonExchangeType = JalbeDex.ApplicationCore.Primitives.Enums.Trade.CommonExchangeType;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions.SubServices;

public class HyperLiquidSpotPositionsSubService
	: SpotPositionsSubServiceBase
{
	public HyperLiquidSpotPositionsSubService(
		JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common.ExchangeInfoService exchangeInfoService,
		TradingInformationContainer tradingInformationContainer,
		ECC ecc
	) : base(CommonExchangeType.HyperLiquid, exchangeInfoService, tradingInformationContainer, ecc)
	{
	}

	/// <summary>
	/// Completes synchronously. The returned dictionary is the read-only FrozenDictionary.Empty
	/// instance.
	/// </summary>
	public override Task<IReadOnlyDictionary<CurrencyPair, Position>> Inject(
		ApiKeyConfigurationModel apiKey,
		CancellationToken ct
	) => Task.FromResult<IReadOnlyDictionary<CurrencyPair, Position>>(FrozenDictionary<CurrencyPair, Position>.Empty);

	/// <summary>
	/// This zero triple is the same result the Gate sub-service returns when it finds nothing to
	/// reconstruct and no price.
	/// </summary>
	protected override Task<(decimal, decimal, decimal)>
	ReconstructSpotPositionAsync(
		string baseAsset,
		decimal? maxBaseAmountToReconstruct,
		CancellationToken ct
	) => Task.FromResult((0m, 0m, 0m));
}
