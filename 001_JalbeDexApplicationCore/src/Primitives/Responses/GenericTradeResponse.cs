namespace JalbeDex.ApplicationCore.Primitives.Responses;

/// <summary>
/// Single trade row wrapped into a common record, with price and
/// quantity held as typed <see cref="decimal" /> values.
/// </summary>
public readonly record struct GenericTradeResponse(
    long     EventTime,
    bool     IsMarketMaker,
    decimal  Price,
    decimal  Quantity
);
