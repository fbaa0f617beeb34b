/*
 * Creates a chart sub-service bound to one currency pair and candle interval.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;

public interface IExchangeChartSubServiceBuilder
{
    IExchangeChartSubService Create(CurrencyPair currencyPair, string interval);
}
