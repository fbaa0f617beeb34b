using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.Presentation.SystemServices;
using JalbeDex.Presentation.SystemSpecific;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalbeDex.Presentation.HostBuilders;

/// <summary>
/// Sounds, speech and Discord presence, with the hosted services the host starts and stops.
/// </summary>
public static class AddSystemServicesExtensions
{
    public static IServiceCollection AddSoundManager(this IServiceCollection services)
    {
        // Speech is taken lazily: the speech service reads the configuration, which itself needs
        // the sound manager.
        services.AddSingleton(s => new SoundManager(
            s.GetRequiredService<ILogger<SoundManager>>(),
            new Lazy<OverlayClockSpeechService>(s.GetRequiredService<OverlayClockSpeechService>)));
        services.AddSingleton<ISoundManager>(s => s.GetRequiredService<SoundManager>());
        return services;
    }

    public static IServiceCollection AddEdgeTtsService(this IServiceCollection services)
    {
        services.AddSingleton<OverlayClockSpeechService>();
        services.AddHostedService<OverlayClockSpeechShutdownHostedService>();
        return services;
    }

    public static IServiceCollection AddDiscordRpc(this IServiceCollection services)
    {
        services.AddHostedService<DiscordRpcHostedService>();
        return services;
    }
}
