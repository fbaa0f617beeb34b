/*
 * Finds and caches the directory of the per-user roaming-and-local .NET configuration file,
 * retrying briefly when opening the configuration fails because the file is in use by another
 * process.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace JalbeDex.Presentation.SystemSpecific;

internal static class UserConfigPathProvider
{
    private static readonly object Lock = new();
    private static string? _cachedPath;
    private static bool _initialized;

    public static string? GetSavePath()
    {
        // The unlocked check is a fast path once initialized; the second check inside the lock
        // stops two threads from both opening the configuration.
        if (_initialized)
            return _cachedPath;

        lock (Lock)
        {
            if (_initialized)
                return _cachedPath;

            Exception? lastException = null;
            for (var attempt = 1; attempt <= 3; attempt++)
            {
                try
                {
                    var path = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal)
                        .FilePath;

                    _cachedPath = Path.GetDirectoryName(path);
                    _initialized = true;
                    return _cachedPath;
                }
                catch (ConfigurationErrorsException ex)
                {
                    lastException = ex;
                    // Only the in-use IOException is retried, sleeping 50 then 100 ms; a third
                    // failure or any other configuration error is rethrown, and nothing is cached,
                    // so the next call tries again.
                    if (ex.InnerException is IOException ioEx &&
                        ioEx.Message?.Contains("being used by another process") == true &&
                        attempt < 3)
                    {
                        Thread.Sleep(50 * attempt);
                        continue;
                    }

                    throw;
                }
            }

            if (lastException is not null)
                throw lastException;
        }

        return _cachedPath;
    }
}
