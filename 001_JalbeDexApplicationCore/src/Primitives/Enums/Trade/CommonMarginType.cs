/*
 * Margin mode, either cross or isolated, with Cross as the zero value.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Trade;

public enum CommonMarginType
{
    Cross,
    Isolated
}
