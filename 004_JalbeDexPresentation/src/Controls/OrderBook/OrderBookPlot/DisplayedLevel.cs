/*
 * Describes a level drawn on the order book plot: its price position, its level type, whether it
 * has triggered, and a timestamp with a date string.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;

public class DisplayedLevel
{
    public double PriceCoordinate
    {
        get => _priceCoordinate;
        set => _priceCoordinate = value;
    }

    /// <summary>
    /// DateText is not derived from TimeStump here, so callers must keep the two in step.
    /// </summary>
    public string DateText
    {
        get => _dateText;
        set => _dateText = value;
    }

    public DateTime TimeStump
    {
        get => _timeStump;
        set => _timeStump = value;
    }

    public GenericLevelType Type
    {
        get => _type;
        set => _type = value;
    }

    public bool IsTriggered
    {
        get => _isTriggered;
        set => _isTriggered = value;
    }

    private double _priceCoordinate;
    private DateTime _timeStump;
    private GenericLevelType _type;
    private bool _isTriggered;
    private string _dateText = string.Empty;
}
