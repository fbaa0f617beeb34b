namespace JalbeDex.ApplicationCore.Primitives;

// Names BinanceBTCUSDTCorrelationService reads as Primitives.Resources: the pair it follows and the title of its retry notice.
public static class Resources
{
    public const string BTCUSDT = "BTCUSDT";

    public static class Errors
    {
        public const string ReinitializationIteration = "BTC correlation";
        public const string ReinitializationSuccessful = "BTC correlation data reloaded";
    }
}
