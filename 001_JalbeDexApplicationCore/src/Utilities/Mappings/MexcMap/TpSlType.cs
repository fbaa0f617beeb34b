namespace JalbeDex.ApplicationCore.Utilities.Mappings.MexcMap;

/// <summary>
/// The protective leg of a Mexc TP/SL order; the local order id of each leg ends in its suffix.
/// </summary>
public enum TpSlType
{
    TakeProfit,
    StopLoss
}

public static class TpSlTypeExtensions
{
    public static string Suffix(this TpSlType type) => type == TpSlType.TakeProfit ? "_tp" : "_sl";
}
