namespace JalbeDex.ApplicationCore.Primitives.Types.Trade;

/// <summary>
/// The search helpers use these quote codes as their own literals, so change both together.
/// </summary>
public static class USDC
{
    public const string Value = "USDC";
}

public static class USDT
{
    public const string Value = "USDT";
}
