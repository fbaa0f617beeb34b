/*
 * Tracks which of two base domains, primary or secondary, callers should use, each in a REST and a
 * non-REST form, and lets callers flip between them. Flips are serialized by a one-slot semaphore
 * and limited to one per fifteen minutes.
 */
using Microsoft.Extensions.Logging;

namespace Updater.Services;

public sealed class DomainManager
{
    public bool IsNextLevelRouting
    {
        get
        {
            return _isNextLevelRouting;
        }
    }
    
    private readonly ILogger<DomainManager> _logger;
    private bool _isNextLevelRouting;
    private readonly  SemaphoreSlim _sem = new(1, 1);
    private DateTime _previousRollBack = DateTime.MinValue;
    
    public DomainManager(ILogger<DomainManager> logger)
    {
        _logger = logger;
    }

    private static readonly Uri _primaryDomainWithoutRest = new(Constants.PrimaryDomainWithoutRest);
    private static readonly Uri _secondaryDomainWithoutRest = new(Constants.SecondaryDomainWithoutRest);
    private static readonly Uri _primaryDomainRest = new(Constants.PrimaryDomainRest);
    private static readonly Uri _secondaryDomainRest = new(Constants.SecondaryDomainRest);

    public Uri GetCurrentDomain(bool rest)
    {
        if (rest)
            return _isNextLevelRouting ? _secondaryDomainRest : _primaryDomainRest;
        
        return _isNextLevelRouting ? _secondaryDomainWithoutRest : _primaryDomainWithoutRest;
    }

    public async Task SwitchDomain()
    {
        // Concurrent callers wait here, so only one at a time reads and updates the timestamp and
        // the flag.
        await _sem.WaitAsync();

        try
        {
            // The first call always toggles because the last switch starts at DateTime.MinValue;
            // after a switch at 10:00, a call at 10:10 only logs, while one at 10:16 toggles back.
            if (DateTime.Now - _previousRollBack >= TimeSpan.FromMinutes(15))
            {
                _isNextLevelRouting = !_isNextLevelRouting;
                _logger.LogWarning(Logging.RollingBackProd, _isNextLevelRouting);
                _previousRollBack = DateTime.Now;
            }
            else
                _logger.LogInformation(Logging.RollingBackProdInvalid, _isNextLevelRouting);
        }
        finally
        {
            _sem.Release();
        }
    }
}
