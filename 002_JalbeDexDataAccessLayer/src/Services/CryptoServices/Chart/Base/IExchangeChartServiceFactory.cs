using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;

public interface IExchangeChartServiceFactory
{
    /// <summary>
    /// Builds a chart service for one pair and interval; the interval is passed as text.
    /// </summary>
    Task<ExchangeChartService> CreateAsync(CurrencyPair currencyPair, string interval,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds a one-minute chart service for the pair's base and quote on a reference chart.
    /// </summary>
    Task<ExchangeChartService> CreateAsync(CurrencyPair currencyPair, WellKnownChartExchangeType chartExchangeType,
        CancellationToken cancellationToken = default);
}
