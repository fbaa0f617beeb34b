// Stand-in for Binance.Net (not served here): the ticker contracts the project binds its ticker handlers to.
namespace Binance.Net.Interfaces
{
    /// <summary>Spot 24 hour ticker.</summary>
    public interface IBinanceTick
    {
        string Symbol { get; }
        decimal LastPrice { get; }
        decimal PriceChangePercent { get; }
        decimal Volume { get; }
    }

    /// <summary>Futures 24 hour ticker.</summary>
    public interface IBinance24HPrice
    {
        string Symbol { get; }
        decimal LastPrice { get; }
        decimal PriceChangePercent { get; }
        decimal Volume { get; }
    }
}
