/*
 * Per-exchange source of open-interest data for currency pairs, identified by ExchangeType.
 * Supports tells whether a pair can be queried. GetHistoryAsync returns points for an interval,
 * and GetCurrentAsync returns the latest point.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OpenInterest;

public interface IExchangeOpenInterestGateway
{
    CommonExchangeType ExchangeType { get; }

    bool Supports(ApplicationCore.Primitives.Models.Chart.CurrencyPair currencyPair);

    Task<IReadOnlyList<JalbeDex.ApplicationCore.Primitives.Models.OpenInterest.OpenInterestPoint>> GetHistoryAsync(
        ApplicationCore.Primitives.Models.Chart.CurrencyPair currencyPair,
        string interval,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The result is nullable, so callers must handle a missing current point.
    /// </summary>
    Task<JalbeDex.ApplicationCore.Primitives.Models.OpenInterest.OpenInterestPoint?> GetCurrentAsync(
        ApplicationCore.Primitives.Models.Chart.CurrencyPair currencyPair,
        CancellationToken cancellationToken = default);
}
