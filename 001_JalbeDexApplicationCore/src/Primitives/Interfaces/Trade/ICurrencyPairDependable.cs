/*
 * Marks an object bound to one CurrencyPair, which can be set only at initialization through init.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Trade;

public interface ICurrencyPairDependable
{
    CurrencyPair CurrencyPair { get; init; }
}
