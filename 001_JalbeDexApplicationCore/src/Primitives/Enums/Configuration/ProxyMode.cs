/*
 * Five modes valued 0–4; default(ProxyMode) is OnlyTrade, not None.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

public enum ProxyMode
{
    OnlyTrade,
    Everything,
    None,
    Active,
    Cloudflare
}
