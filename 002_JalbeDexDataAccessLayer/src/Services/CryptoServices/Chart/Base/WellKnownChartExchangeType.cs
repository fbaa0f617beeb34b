namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;

/// <summary>
/// Chart sources named by the generated order book presets; each is passed to
/// IExchangeChartServiceFactory.CreateAsync as text under its own name.
/// </summary>
public static class WellKnownChartExchangeType
{
    public const string BybitLinear = nameof(BybitLinear);
    public const string MexcLinear = nameof(MexcLinear);
}
