/*
 * Carries one funding level for the plot: its price position, its rate in percent and the time
 * left until the next funding, each in a pass-through property.
 */
namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;

public class DisplayedFundingLevel
{
    public double PriceCoordinate
    {
        get => _priceCoordinate;
        set => _priceCoordinate = value;
    }

    public decimal RatePercent
    {
        get => _ratePercent;
        set => _ratePercent = value;
    }

    public TimeSpan TimeToNextFunding
    {
        get => _timeToNextFunding;
        set => _timeToNextFunding = value;
    }

    private double _priceCoordinate;
    private decimal _ratePercent;
    private TimeSpan _timeToNextFunding;
}
