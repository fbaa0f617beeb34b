using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;

public interface IExchangeChartServiceFactory
{
    /// <summary>
    /// Builds a chart service for one pair and interval; the interval is passed as text.
    /// </summary>
    Task<ExchangeChartService> CreateAsync(CurrencyPair currencyPair, string interval,
        CancellationToken cancellationToken = default);
}
