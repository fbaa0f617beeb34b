/*
 * One shared set of account kinds; Margin comes last, after Unknown, with the value 10.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Trade
{
    public enum CommonAccountType
    {
        Spot,
        Futures,
        Investment,
        CopyTrading,
        Option,
        Fund,
        Unified,
        Trading,
        Contract,
        Unknown,
        Margin
    }
}
