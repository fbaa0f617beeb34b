/*
 * Maps each TigerX server option to its endpoint addresses. A single static dictionary pairs every
 * listed server with one TigerXEndpoints record, built from the matching HTTP base address and the
 * private and algo WebSocket URLs. Callers look up endpoints by server value.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;

/// <summary>Конечные точки TigerX на одном сервере: Trade API, приватный WS, отдельный private WS для алго-ордеров.</summary>
public class TigerXEndpoints
{
    /// <summary>
    /// Base address for the Trade API. All three properties are required, so every instance must
    /// set them when it is created.
    /// </summary>
    public required string Http { get; set; }
    public required string WsPrivate { get; set; }
    public required string WsPrivateAlgo { get; set; }
}

/// <summary>
/// HTTP и WebSocket адреса TigerX для каждого значения <see cref="TigerXServer"/>.
/// </summary>
public static class TigerXServerConfig
{
    /// <summary>
    /// Built once when the type initializes, with five entries. Indexing a server value that has no
    /// entry here throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<TigerXServer, TigerXEndpoints> Endpoints { get; } = new()
    {
        [TigerXServer.Frankfurt1] = new TigerXEndpoints
        {
            Http = TigerXApiBaseAddress.Mainnet,
            WsPrivate = TigerXWsUrls.Mainnet.Private,
            WsPrivateAlgo = TigerXWsUrls.Mainnet.AlgoPrivate
        },
        [TigerXServer.Frankfurt2] = new TigerXEndpoints
        {
            Http = TigerXApiBaseAddress.Demo,
            WsPrivate = TigerXWsUrls.Demo.Private,
            WsPrivateAlgo = TigerXWsUrls.Demo.AlgoPrivate
        },
        [TigerXServer.Frankfurt3] = new TigerXEndpoints
        {
            Http = TigerXApiBaseAddress.Alpha,
            WsPrivate = TigerXWsUrls.Alpha.Private,
            WsPrivateAlgo = TigerXWsUrls.Alpha.AlgoPrivate
        },
        [TigerXServer.Tokyo1] = new TigerXEndpoints
        {
            Http = TigerXApiBaseAddress.AlphaBeta,
            WsPrivate = TigerXWsUrls.AlphaBeta.Private,
            WsPrivateAlgo = TigerXWsUrls.AlphaBeta.AlgoPrivate
        },
        [TigerXServer.Tokyo2] = new TigerXEndpoints
        {
            Http = TigerXApiBaseAddress.Gamma,
            WsPrivate = TigerXWsUrls.Gamma.Private,
            WsPrivateAlgo = TigerXWsUrls.Gamma.AlgoPrivate
        }
    };
}
