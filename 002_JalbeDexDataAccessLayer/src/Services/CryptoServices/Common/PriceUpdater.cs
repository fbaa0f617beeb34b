using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

/// <summary>
/// Service for updating cryptocurrency prices from various exchanges
/// </summary>
public partial class PriceUpdater : IDisposable
{
    /// <summary>
    /// Event that is raised when a cryptocurrency price is updated
    /// </summary>
    public event Action<CurrencyPair, decimal>? MarketPriceUpdated;

}
