/*
 * Connects a shared screener book to one chart. It holds the current currency pair and refresh
 * target, subscribes to the book's update and snapshot events, and pushes that pair's sell and buy
 * densities, sorted by volume from high to low, to the refresh service. A lock-guarded flag starts
 * the screener service once per start/stop cycle. Snapshots and Resync always recompute, while
 * updates recompute only when they mention the pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;

public class ScreenerServiceChartAdapter : IDisposable
{
    private readonly ScreenerService _screenerService;
    private readonly ScreenerGenericConfiguration _screenerGenericConfiguration;
    /// <summary>
    /// Guarded by _lock and set between a starting BeginUpdating and the next StopUpdating, so
    /// Initialize and StopAsync run once per cycle.
    /// </summary>
    private bool _started;
    private IScreenerChartRefreshService? _chartRefreshService;
    private CurrencyPair? _currencyPair;
    private IScreenerBook ScreenerBook => _screenerService.ScreenerBook;
    private readonly Lock _lock = new();

    public ScreenerServiceChartAdapter(ScreenerService screenerService, AppConfiguration appConfiguration)
    {
        _screenerService = screenerService;
        _screenerGenericConfiguration = appConfiguration.ScreenerGenericConfiguration;
    }


    public async Task BeginUpdating(CurrencyPair currencyPair,
        IScreenerChartRefreshService chartRefreshService)
    {
        _currencyPair = currencyPair;
        _chartRefreshService = chartRefreshService;
        // Removing before adding stops a repeated BeginUpdating from subscribing twice, which
        // would refresh the chart twice per event.
        ScreenerBook.OnUpdate -= OnUpdate;
        ScreenerBook.OnNewSnapshot -= OnNewSnapshot;


        ScreenerBook.OnUpdate += OnUpdate;
        ScreenerBook.OnNewSnapshot += OnNewSnapshot;
        

        // With no market enabled, the service is not initialized, but the chart is still filled
        // from what the book already holds.
        if (_screenerGenericConfiguration is { IsAnyMarketEnabled: false })
        {
            OnNewSnapshot();
            return;
        }

        // The flag is decided under the lock, but Initialize is awaited outside it, because a lock
        // scope cannot span an await.
        var startScreener = false;
        using (_lock.EnterScope())
        {
            if (!_started)
            {
                _started = true;
                startScreener = true;
            }
        }

        if (startScreener)
        {
            await _screenerService.Initialize();
        }

        OnNewSnapshot();
    }


    public (List<ScreenerUpdate> sellDensities, List<ScreenerUpdate> buyDensities) GetDensitiesForPair(
        CurrencyPair pair)
    {
        // Example: sell entries for this pair with volumes 5 and 9 plus one for another pair give
        // a sell list of this pair only, 9 before 5.
        var (sell, buy) = ScreenerBook.GetSnapshot();

        var sellDensitityTravelThruDensities = sell.Where(x => x.CurrencyPair.Equals(pair))
            .OrderByDescending(x => x.PriceLevelVolume).ToList();

        var buyDensityTravelThruDensities = buy.Where(x => x.CurrencyPair.Equals(pair))
            .OrderByDescending(x => x.PriceLevelVolume).ToList();
        return (sellDensitityTravelThruDensities, buyDensityTravelThruDensities);
    }

    private void OnNewSnapshot()
    {
        // The pair is null before BeginUpdating and after StopUpdating, so events then do nothing.
        if (_currencyPair == null)
        {
            return;
        }

        var densities = GetDensitiesForPair(_currencyPair);
        _chartRefreshService?.RefreshUpdate(densities);
    }

    public void Resync()
    {
        OnNewSnapshot();
    }

    public async Task StopUpdating()
    {
        // Cleared first, so a handler that checks after this point skips the refresh.
        _currencyPair = null;
        _chartRefreshService = null;
        ScreenerBook.OnUpdate -= OnUpdate;
        ScreenerBook.OnNewSnapshot -= OnNewSnapshot;


        using (_lock.EnterScope())
        {
            // Skips stopping when the service was never started or another call already stopped
            // it.
            if (!_started) return;
            _started = false;
        }

        await _screenerService.StopAsync();
    }

    private async Task OnUpdate((List<ScreenerUpdate> Down, List<ScreenerUpdate> Up) updateTuple)
    {
        if (_currencyPair == null) return;

        var upDensity = updateTuple.Down.FirstOrDefault(x => x.CurrencyPair == _currencyPair);
        var downDensity = updateTuple.Up.FirstOrDefault(x => x.CurrencyPair == _currencyPair);
        // A matching entry only triggers the refresh, which still reads the full snapshot.
        if (upDensity != null || downDensity != null)
        {
            var densities = GetDensitiesForPair(_currencyPair);
            _chartRefreshService?.RefreshUpdate(densities);
        }
    }


    public async void Dispose()
    {
        // Any exception from unsubscribing or stopping is swallowed, so disposal does not fail.
        try
        {
            ScreenerBook.OnUpdate -= OnUpdate;
            ScreenerBook.OnNewSnapshot -= OnNewSnapshot;
            await StopUpdating();
        }
        catch
        {
            // ignored
        }
    }
}
