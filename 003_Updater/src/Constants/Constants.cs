namespace Updater;

/// <summary>
/// Addresses, folder names and lookup names the updater's start and its services read.
/// The server address comes from the environment variable named by <see cref="ServerSetting"/>;
/// without it the updater talks to the server stand-in on this machine's loopback.
/// </summary>
public static class Constants
{
    public const string ServerSetting = "JALBEDEX_UPDATER_SERVER";
    public const string DefaultServer = "http://127.0.0.1:5080/";

    private static readonly string Server = WithSlash(Environment.GetEnvironmentVariable(ServerSetting) ?? DefaultServer);

    public static readonly string PrimaryDomainRest = Server;
    public static readonly string SecondaryDomainRest = Server;
    public static readonly string PrimaryDomainWithoutRest = Server;
    public static readonly string SecondaryDomainWithoutRest = Server;

    public const string SystemNetHttpClient = "System.Net.Http.HttpClient";
    public const string NetHttpHttpHandlers = "Microsoft.Extensions.Http";

    public const string JT_Client = "JalbeDex";
    public const string Logs = "Logs";

    public static readonly string ProviderIpapi = Server + "geo/ipapi";
    public static readonly string ProviderIpinfo = Server + "geo/ipinfo";
    public const string ProviderIpapiCurrentCode = "country_code_iso3";
    public const string ProviderIpinfoCurrentCode = "country";

    public const string CountryIRN = "IRN";
    public const string CountryPRK = "PRK";
    public const string CountrySYR = "SYR";
    public const string CountryCUB = "CUB";

    private static string WithSlash(string address) => address.EndsWith('/') ? address : address + "/";
}
