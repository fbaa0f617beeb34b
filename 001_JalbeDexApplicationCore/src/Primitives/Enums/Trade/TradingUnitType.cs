/*
 * The unit a trade amount is given in, either Lot or Usdt.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Trade;

public enum TradingUnitType
{
    Lot,
    Usdt
}
