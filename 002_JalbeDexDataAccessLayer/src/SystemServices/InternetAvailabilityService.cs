/*
 * Checks, during initialization, whether the geolocation service reports a restricted area and
 * switches the domain if so, then starts a background loop that pings the product server's host
 * every five seconds. The loop runs until Dispose cancels the shared token source. Each change in
 * reachability is stored in LastStatus before InternetStatusChanged subscribers are told. The
 * restricted-area check finishes before monitoring begins.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.DataAccessLayer.HttpUtilities;
using JalbeDex.DataAccessLayer.Services.ServerQueryServices;
using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.DataAccessLayer.SystemServices;

public class InternetAvailabilityService : InitializableService, IDisposable
{
    private readonly GeoLocationService _geoLocationService;
    private readonly DomainManager _domainManager;
    private readonly IHandlingNotificationManager _handlingNotificationManager;
    private readonly ILogger<InternetAvailabilityService> _logger;
    private readonly CancellationTokenSource _cts;
    private static readonly TimeSpan MonitorInterval = TimeSpan.FromSeconds(5);

    public event Action<bool>? InternetStatusChanged;

    /// <summary>
    /// Starts as true, so a host that answers the first probe raises no event; only a first failure
    /// does.
    /// </summary>
    public bool LastStatus { get; private set; } = true;

    public InternetAvailabilityService(
        GeoLocationService geoLocationService,
        DomainManager domainManager,
        IHandlingNotificationManager handlingNotificationManager,
        ILogger<InternetAvailabilityService> logger)
    {
        _geoLocationService = geoLocationService;
        _domainManager = domainManager;
        _handlingNotificationManager = handlingNotificationManager;
        _logger = logger;
        _cts = new CancellationTokenSource();
    }

    protected override async Task InitializeService(CancellationToken ct = default)
    {
        if (await _geoLocationService.IsInRestrictedAreasAsync())
        {
            _domainManager.SwitchDomain();
        }

        // The loop task is discarded, so initialization returns without waiting for the first
        // probe. The loop listens only to _cts, not to the token passed in here.
        _ = MonitorAsync(_cts.Token);
    }

    /// <summary>
    /// Probes every few seconds until disposed; a change of the result updates LastStatus and raises
    /// InternetStatusChanged once.
    /// </summary>
    private async Task MonitorAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            var available = await IsInternetAvailableAsync(ct);
            if (available != LastStatus)
            {
                LastStatus = available;
                _logger.LogWarning("Internet connection available: {Available}", available);
                // LastStatus is set first, so handlers that read it see the new value.
                InternetStatusChanged?.Invoke(available);
            }

            try
            {
                // Cancellation during the wait ends the loop at once. Cancellation during a probe
                // takes effect when this delay starts.
                await Task.Delay(MonitorInterval, ct);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }

    private async Task<bool> IsInternetAvailableAsync(CancellationToken ct)
    {
        try
        {
            using var ping = new Ping();
            // Each probe gives up after 2000 ms, so a call reports no connectivity within about
            // two seconds even when the host never answers. The passed token is not forwarded to
            // the ping. The probed host is the product server's, from its one setting.
            var reply = await ping.SendPingAsync(ProductServerSetting.RestAddress.Host, 2000);
            return reply.Status == IPStatus.Success;
        }
        catch (PingException)
        {
            return false;
        }
        catch (TaskCanceledException)
        {
            return false;
        }
        catch
        {
            return false;
        }
    }

    public void Dispose()
    {
        // Cancel runs before Dispose so the loop can see the request. A disposed source cannot be
        // reused, so monitoring cannot restart.
        _cts.Cancel();
        _cts.Dispose();
    }
}
