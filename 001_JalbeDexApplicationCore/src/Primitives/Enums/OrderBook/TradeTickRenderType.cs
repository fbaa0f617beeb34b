/*
 * The shape used to draw each trade tick, either an ellipse or a rectangle.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook
{
    public enum TradeTickRenderType
    {
        Ellipse,
        Rectangle
    }
}
