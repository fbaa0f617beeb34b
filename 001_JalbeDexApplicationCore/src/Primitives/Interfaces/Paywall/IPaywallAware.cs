using System.Threading.Tasks;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall
{
    /// <summary>
    /// Hook for paywall-driven access transitions. Both members fire only on actual state changes
    /// (transition between access-allowed and access-blocked).
    /// </summary>
    public interface IPaywallAware
    {
        /// <summary>
        /// Called when access transitions to blocked or back to allowed.
        /// </summary>
        /// <param name="currentAccess">Whether access is now granted.</param>
        /// <param name="previousAccess">Whether access was granted before the transition.</param>
        Task SetAccessAsync(bool currentAccess, bool previousAccess);
    }
}
