/*
 * Hosted service whose only job is to call Shutdown on the overlay clock speech service when the
 * host stops; starting does nothing.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace JalbeDex.Presentation.SystemSpecific;

internal sealed class OverlayClockSpeechShutdownHostedService : IHostedService
{
    private readonly OverlayClockSpeechService _speech;

    public OverlayClockSpeechShutdownHostedService(OverlayClockSpeechService speech) => _speech = speech;

    public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    /// <summary>
    /// Runs during host shutdown and completes synchronously once Shutdown has returned.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        _speech.Shutdown();
        return Task.CompletedTask;
    }
}
