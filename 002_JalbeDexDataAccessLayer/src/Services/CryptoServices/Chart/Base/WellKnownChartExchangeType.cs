namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;

/// <summary>
/// Charts that serve as a reference for any pair: the same base and quote on the named
/// exchange's linear (futures) market.
/// </summary>
public enum WellKnownChartExchangeType
{
    BybitLinear,
    MexcLinear
}
