/*
 * A single hook, RefreshClients, for types whose clients can be rebuilt on demand.
 */
namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Proxy
{
    public interface IProxyRecreatable
    {
        void RefreshClients();
    }
}
