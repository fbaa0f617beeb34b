/*
 * Tells which part of the API settings changed: the options themselves or the proxy mode.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration
{
    public enum ApiOptionsChangeType
    {
        ApiOptions,
        ProxyMode
    }
}
