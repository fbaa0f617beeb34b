/*
 * Wraps a SemaphoreSlim as a lock you can await. Lock or LockAsync waits for a slot and returns a
 * PFLockReleaser, whose Dispose releases that slot, so callers hold it in a using block.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.ApplicationCore.Utilities
{
    public sealed class PFLock
    {
        private readonly SemaphoreSlim mtx;

        /// <summary>
        /// With counts above 1, that many holders can be inside the lock at once.
        /// </summary>
        public PFLock(int initialCount = 1, int maxCount = 1)
        {
            mtx = new SemaphoreSlim(initialCount, maxCount);
        }

        public async ValueTask<PFLockReleaser> LockAsync(CancellationToken ct = default)
        {
            await mtx.WaitAsync(ct).ConfigureAwait(false);

            return new PFLockReleaser(mtx);
        }

        public PFLockReleaser Lock(CancellationToken ct = default)
        {
            mtx.Wait(ct);

            return new PFLockReleaser(mtx);
        }

        /// <summary>
        /// A default-constructed releaser has a null semaphore, so its Dispose does nothing.
        /// </summary>
        public readonly struct PFLockReleaser : IDisposable
        {
            private readonly SemaphoreSlim? mtx;

            internal PFLockReleaser(SemaphoreSlim mtx) => this.mtx = mtx;
            public void Dispose() => mtx?.Release();
        }
    }
}
