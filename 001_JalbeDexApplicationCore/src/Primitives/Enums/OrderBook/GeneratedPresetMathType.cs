/*
 * Three aggregation kinds: Median 0, Average 1, Max 2.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

public enum GeneratedPresetMathType
{
    Median,
    Average,
    Max
}
