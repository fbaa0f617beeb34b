/*
 * Factory signature producing a PaywallAccessCoordinator from an IPaywallAware and an optional
 * SemaphoreSlim gate, which defaults to null.
 */
using System.Threading;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;

namespace JalbeDex.ApplicationCore.Helpers
{
    public delegate PaywallAccessCoordinator CreatePaywallAccessCoordinator(
        IPaywallAware paywallAware,
        SemaphoreSlim? gate = null);
}
