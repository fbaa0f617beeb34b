/*
 * Four connection protocols, implicitly valued from HTTP 0 to SOCKS5 3.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

public enum ProtocolType
{
    HTTP,
    HTTPS,
    SOCKS4,
    SOCKS5
}
