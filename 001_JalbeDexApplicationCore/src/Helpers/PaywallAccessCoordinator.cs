/*
 * Mirrors a paywall's access flag onto an IPaywallAware object. Each PermissionChanged event and
 * each HandleAccessChangedAsync call sets HasAccess and passes the new and previous values to
 * SetAccessAsync. Updates run one at a time under a semaphore, which a caller may supply and
 * share. Dispose unsubscribes and makes later or waiting updates return early.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Services;

namespace JalbeDex.ApplicationCore.Helpers
{
	public class PaywallAccessCoordinator : IDisposable
	{
		private readonly IPaywall paywall;
		private readonly IPaywallAware paywallAware;
		private readonly SemaphoreSlim gate;
		private bool disposed;

		public bool HasAccess { get; private set; }
		public SemaphoreSlim Gate => gate;

		public PaywallAccessCoordinator(IPaywall paywall, IPaywallAware paywallAware, SemaphoreSlim? semaphoreSlim = null)
		{
			this.paywall = paywall;
			this.paywallAware = paywallAware;
			gate = semaphoreSlim ?? new SemaphoreSlim(1, 1);
			paywall.PermissionChanged += OnPermissionChanged;
			HasAccess = paywall.HasAccess;
		}

		private void OnPermissionChanged(bool newAccess)
		{
			// The handler returns at once; the update runs off the dispatcher thread and its task
			// is not awaited.
			_ = Executor.AvoidMainThread(() => UpdateAccessAsync(newAccess));
		}

		private async Task UpdateAccessAsync(bool newAccess)
		{
			if (disposed)
			{
				return;
			}
			
			await gate.WaitAsync().ConfigureAwait(false);
			try
			{
				try
				{
					// Checked again after waiting, since Dispose may have run while this update
					// queued on the gate.
					if (disposed)
					{
						return;
					}
					
					bool old = HasAccess;
					HasAccess = newAccess;

					// Any exception is swallowed, so HasAccess keeps the new value even if the
					// aware object failed.
					await paywallAware.SetAccessAsync(newAccess, old).ConfigureAwait(false);
				}
				catch (Exception)
				{
					// ignored
				}
			}
			finally
			{
				gate.Release();
			}
		}

		/// <summary>
		/// Hands the paywall's current access to the aware object, as a permission change does.
		/// </summary>
		public Task HandleAccessChangedAsync() => UpdateAccessAsync(paywall.HasAccess);

		public void Dispose()
		{
			disposed = true;
			paywall.PermissionChanged -= OnPermissionChanged;
		}
	}
}
