/*
 * How tick clusters render: by opacity, by fill, or by both combined.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook
{
    public enum TickClusterRenderType
    {
        Opacity,
        Fill,
        OpacityWithFill
    }
}
