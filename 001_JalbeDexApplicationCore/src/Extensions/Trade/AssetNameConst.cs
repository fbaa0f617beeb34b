namespace JalbeDex.ApplicationCore.Extensions.Trade;

/// <summary>
/// Names of the aggregate asset rows, which stay in the asset list even with zero balances.
/// </summary>
public static class AssetNameConst
{
    public const string All = "ALL";
    public const string Pnl = "PNL";
}
