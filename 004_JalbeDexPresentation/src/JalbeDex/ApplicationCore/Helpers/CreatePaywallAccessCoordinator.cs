/*
 * Delegate type that builds a paywall access coordinator from a paywall-aware object and a
 * caller-owned semaphore.
 */
using System.Threading;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;

namespace JalbeDex.ApplicationCore.Helpers;

public delegate IPaywallAccessCoordinator CreatePaywallAccessCoordinator(
    IPaywallAware paywallAware,
    SemaphoreSlim gate);
