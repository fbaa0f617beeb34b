using JalbeDex.ApplicationCore.Primitives.Enums.Analytics;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using ScottPlot;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;

public class DisplayedAnalyticsObject
{
    public double PriceCoordinate { get; init; }
    public bool IsTriggered { get; init; }
    public TradingOperationType? Side { get; init; }
    public MonitoredObjectType Type { get; init; }
    /// <summary>
    /// Cached rendered width; null means not yet measured.
    /// </summary>
    public float? MeasuredWidth;
    public string Text { get; private set; } = string.Empty;

    private decimal _quantity;
    public decimal Quantity
    {
        get => _quantity;
        set
        {
            _quantity = value;
            // Text is rebuilt only when Quantity is set, so Type must be set first; a Type other
            // than the two monitor types throws here.
            Text = Type switch
            {
                MonitoredObjectType.OnDensityChangeSignal => LocalizationAdapter.LevelText,
                MonitoredObjectType.OnDensityChangePlaceMarketOrder => string.Join(
                    LanguageAdapter.SeparatorText,
                    LanguageAdapter.CoinsText,
                    _quantity),
                _ => throw new ArgumentOutOfRangeException(),
            };
        }
    }
}
