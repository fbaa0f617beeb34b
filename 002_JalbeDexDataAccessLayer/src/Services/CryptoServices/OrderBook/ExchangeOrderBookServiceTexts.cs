namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;

// Notices and log templates of ExchangeOrderBookServiceInitializationHelper (leverage and fee look-ups per pair).
internal static class Texts
{
    public const string KucoinLeveregeError = "KuCoin";
    public const string KucoinLeveregeErrorMessage = "Could not load the pair's leverage";
    /// <summary>
    /// {Error} is a structured-logging placeholder, so the logging call needs one matching
    /// argument.
    /// </summary>
    public const string KucoinLeveregeErrorMessageLogger = "KuCoin leverage request failed: {Error}";
    public const string KucoinSymbolErrorMessage = "Could not load the pair's trading fees";
    public const string KucoinSymbolErrorMessageLogger = "KuCoin trading fee request failed: {Error}";
    public const string MexcLeveregeError = "MEXC";
    public const string MexcLeveregeErrorMessage = "Could not load the pair's leverage";
    public const string MexcLeveregeErrorMessageLogger = "MEXC leverage request failed: {Error}";
}

internal static class NullCheckExtensions
{
    /// <summary>
    /// True for any non-null reference; usable as a predicate, e.g. Where(x =&gt; x.IsNotNull()).
    /// </summary>
    public static bool IsNotNull<T>(this T? value) where T : class => value is not null;
}
