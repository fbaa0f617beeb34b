namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

// Asset names the info sub-services report: each exchange's own fee token and the quote stable coin.
internal static class Asset
{
    public static class Gate
    {
        public const string Alternative = "GT";
    }

    public static class HTX
    {
        public const string Alternative = "HT";
    }
}

internal static class QuoteAsset
{
    public const string Tether = "USDT";
}
