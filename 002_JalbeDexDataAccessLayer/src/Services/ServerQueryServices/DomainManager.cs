/*
 * Picks the endpoint URIs callers connect to, with separate REST and socket addresses, and flips
 * between a default pair and a global pair on request. GetCurrentDomain reads the current choice,
 * and SwitchDomain toggles it under a single-slot semaphore at most once per fifteen-minute
 * cooldown.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.Core.Context.I18n;
using System;
using System.Threading;
using System.Threading.Tasks;
namespace JalbeDex.DataAccessLayer.Services.ServerQueryServices;

public sealed class DomainManager
{
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private readonly ILogger<DomainManager> _logger;
    private bool _useGlobal = false;
    /// <summary>
    /// Starting at MinValue means the first SwitchDomain call always passes the cooldown check.
    /// </summary>
    private DateTime _lastChange = DateTime.MinValue;

    private static readonly Uri DefaultUri = new Uri(Phrase.binanceUrl);
    private static readonly Uri DefaultRestUri = new Uri(Phrase.BinanceUrl);
    private static readonly Uri GlobalSocketUri = new Uri(Phrase.binance);
    private static readonly Uri GlobalRestUri = new Uri(Phrase.binanceApi);

    public DomainManager(ILogger<DomainManager> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Reads _useGlobal without taking the semaphore, so a call racing SwitchDomain may return
    /// either pair.
    /// </summary>
    public Uri GetCurrentDomain(bool rest) =>
        rest ? (_useGlobal ? GlobalRestUri : DefaultRestUri) : (_useGlobal ? GlobalSocketUri : DefaultUri);

    public async Task SwitchDomain()
    {
        await _semaphore.WaitAsync();
        try
        {
            // Cooldown check (15 minutes)
            if (DateTime.Now - _lastChange < TimeSpan.FromMinutes(15))
            {
                // Inside the cooldown the flag is left unchanged. For example, a request ten
                // minutes after the last switch is only logged.
                _logger.LogInformation(Phrase.poolNumberError, _useGlobal);
                return;
            }

            _useGlobal = !_useGlobal;

            _logger.LogWarning(Phrase.recoveryError, _useGlobal);

            // The cooldown restarts only after an actual toggle, so skipped requests do not extend
            // it.
            _lastChange = DateTime.Now;
        }
        finally
        {
            _semaphore.Release();
        }
    }
}
