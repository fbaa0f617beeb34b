using JalbeDex.DataAccessLayer.Services.ServerQueryServices;

namespace JalbeDex.Core.Context.I18n;

/// <summary>
/// The product server's addresses that DomainManager switches between, and its log templates. The regional and the global
/// pair both come from <see cref="ProductServerSetting"/>.
/// </summary>
public static class Phrase
{
    /// <summary>Regional streaming address.</summary>
    public static string binanceUrl => ProductServerSetting.SocketAddress.AbsoluteUri;
    /// <summary>Regional REST address.</summary>
    public static string BinanceUrl => ProductServerSetting.RestAddress.AbsoluteUri;
    /// <summary>Global streaming address.</summary>
    public static string binance => ProductServerSetting.SocketAddress.AbsoluteUri;
    /// <summary>Global REST address.</summary>
    public static string binanceApi => ProductServerSetting.RestAddress.AbsoluteUri;

    public const string poolNumberError = "Domain switch skipped: the last switch was less than 15 minutes ago (global: {UseGlobal})";
    public const string recoveryError = "Domain switched (global: {UseGlobal})";
}
