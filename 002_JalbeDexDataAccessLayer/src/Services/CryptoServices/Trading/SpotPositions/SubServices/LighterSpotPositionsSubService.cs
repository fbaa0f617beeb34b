/*
 * Lighter has no spot position sync. Inject ignores the API key and returns an empty map.
 * Reconstruction reports zero amount, zero entry price and zero latest price, so the base class
 * never gets a usable position from this exchange. No exchange client is created or stored.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions.SubServices;

/// <summary>
/// 라이터 현물 포지션 동기화를 담당하는 서브 서비스입니다.
/// </summary>
public sealed class LighterSpotPositionsSubService(ExchangeInfoService exchangeInfoService, TradingInformationContainer tradingInformationContainer, ECC ecc) : SpotPositionsSubServiceBase(CommonExchangeType.Lighter, exchangeInfoService, tradingInformationContainer, ecc)
{
    /// <inheritdoc />
    public override Task<IReadOnlyDictionary<CurrencyPair, Position>> Inject(ApiKeyConfigurationModel apiKey, CancellationToken ct)
    {
        // The result is a fresh empty dictionary on every call.
        return Task.FromResult<IReadOnlyDictionary<CurrencyPair, Position>>(new Dictionary<CurrencyPair, Position>());
    }

    /// <inheritdoc />
    protected override Task<(decimal amountToReconstruct, decimal averageEntryPrice, decimal latestMatchingOrderPrice)> ReconstructSpotPositionAsync(string baseAsset, decimal? maxBaseAmountToReconstruct, CancellationToken ct)
    {
        // The third zero stands where other exchanges return the current ticker price.
        return Task.FromResult<(decimal, decimal, decimal)>((0m, 0m, 0m));
    }
}
