/*
 * Exchange metadata source that is loaded asynchronously by Initialize and read through Snapshot.
 * SymbolUpdated reports individual symbol changes. The service also exposes its exchange type,
 * main stablecoin and an alternative fee asset.
 */
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.SharedApis;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;

public interface IExchangeInfoService
{
    CommonExchangeType ExchangeType { get; }
    string AlternativeFeeAsset { get; }
    string MainStableCoin { get; }

    event Action<SymbolUpdate> SymbolUpdated;

    Task Initialize(CancellationToken cancellationToken);

    ExchangeInfoSnapshot Snapshot();
}
