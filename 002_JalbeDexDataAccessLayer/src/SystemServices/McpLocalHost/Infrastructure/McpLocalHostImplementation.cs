namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Infrastructure;

/// <summary>
/// Values of the <c>snapshot_kind</c> field the quote tools return.
/// </summary>
public static class McpLocalHostImplementation
{
    /// <summary>A snapshot of one symbol.</summary>
    public const string QuotePayloadSnapshotKindExact = "exact_quote";

    /// <summary>A filtered snapshot of many symbols of one market.</summary>
    public const string QuotePayloadSnapshotKindBulk = "bulk";
}
