/*
 * Nine level kinds, implicitly valued 0 to 8 in order.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

public enum GenericLevelType
{
    Level, 
    Signal, 
    Ray, 
    AutoLevel, 
    SignalTrend,
    Density,
    Line,
    Rectangle,
    TriggerZone
}
