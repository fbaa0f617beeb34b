namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub;

/// <summary>
/// Settlement assets of Gate's perpetual futures the user streams are opened for: USDT-settled
/// contracts and inverse (BTC-settled) contracts.
/// </summary>
internal static class GateSettlementAssets
{
    public const string Usdt = "usdt";
    public const string Btc = "btc";
}
