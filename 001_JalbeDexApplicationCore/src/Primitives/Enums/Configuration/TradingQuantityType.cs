/*
 * Five quantity slots valued 1–5, so the default value 0 names none.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

public enum TradingQuantityType
{
    Quantity1 = 1,
    Quantity2 = 2,
    Quantity3 = 3,
    Quantity4 = 4,
    Quantity5 = 5
}
