namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub;

/// <summary>
/// Settlement assets of Gate's perpetual futures the user streams are opened for: USDT-settled
/// contracts and inverse (BTC-settled) contracts.
/// </summary>
internal static class ETC
{
    public const string CROSSED_POSITION_HOLD_MODE = "usdt";
    public const string CROSSED_POSITION_HOLD_MODE_ASSETS_CURRENCY = "btc";
}
