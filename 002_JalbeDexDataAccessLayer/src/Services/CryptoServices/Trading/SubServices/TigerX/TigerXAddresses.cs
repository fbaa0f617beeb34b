namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;

/// <summary>
/// TigerX's addresses for <see cref="TigerXServerConfig"/>. They default to TigerX (the private websockets
/// 004 names, wss://x-api.tiger.trade/wss/private and /wss/private-algo, and their host for REST); no file
/// names other addresses for the other servers, so they share these. The environment variable
/// <see cref="Setting"/> (e.g. http://127.0.0.1:5080/tigerx) points every server elsewhere: REST at that
/// address, the websockets at /wss/private and /wss/private-algo on its host (ws for http, wss for https).
/// </summary>
public static class TigerXApiBaseAddress
{
    public const string Setting = "JALBEDEX_TIGERX_URL";
    private const string DefaultAddress = "https://x-api.tiger.trade";

    internal static string Address => Environment.GetEnvironmentVariable(Setting) is { Length: > 0 } address ? address.TrimEnd('/') : DefaultAddress;

    public static string Mainnet => Address;
    public static string Demo => Address;
    public static string Alpha => Address;
    public static string AlphaBeta => Address;
    public static string Gamma => Address;
}

/// <summary>The private and private-algo websockets of one TigerX server.</summary>
public sealed record TigerXWsServerUrls(string Private, string AlgoPrivate);

public static class TigerXWsUrls
{
    private static TigerXWsServerUrls Urls
    {
        get
        {
            var http = new Uri(TigerXApiBaseAddress.Address);
            var host = new UriBuilder(http.Scheme == Uri.UriSchemeHttp ? "ws" : "wss", http.Host, http.Port).Uri.GetLeftPart(UriPartial.Authority);
            return new TigerXWsServerUrls(host + "/wss/private", host + "/wss/private-algo");
        }
    }

    public static TigerXWsServerUrls Mainnet => Urls;
    public static TigerXWsServerUrls Demo => Urls;
    public static TigerXWsServerUrls Alpha => Urls;
    public static TigerXWsServerUrls AlphaBeta => Urls;
    public static TigerXWsServerUrls Gamma => Urls;
}
