/*
 * Builds a generic host at construction that wires services, HTTP clients and Serilog file
 * logging, then on startup resolves the updater window from that container and shows it. Resolving
 * the window pulls in its view model and, through it, the updater service and its HTTP client, so
 * that whole object graph is created when the window is requested.
 */
using System.IO;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Events;
using Updater.Extensions;
using Updater.HttpUtilities;
using Updater.Services;
using Updater.ViewModels;
using Updater.Windows;

namespace Updater;

public partial class App : Application
{
    private readonly IHost _host;

    public App()
    {
        // Default logging providers are cleared so that the Serilog setup below is the only place
        // log output goes.
        _host = Host.CreateDefaultBuilder()
                    .ConfigureLogging(log => log.ClearProviders())
                    .ConfigureServices((_, services) =>
                    {
                        services.AddSingleton<ManifestYamlParser>();
                        services.AddSingleton<DomainManager>();
                        services.AddHttpClient<GeoLocationService>();
                        
                        services.AddTransient<DomainSwitchHandler>();
                        
                        services.AddDomainChangableAndResilientHttpClient<UpdaterService>(Constants.PrimaryDomainRest);
                        
                        services.AddSingleton<UpdaterWindowViewModel>();
                        services.AddSingleton<UpdaterWindow>();

                        services.AddSerilog();
                    })
                    .UseSerilog((_, conf) =>
                       conf.MinimumLevel.Information()
                           .MinimumLevel.Override(Constants.SystemNetHttpClient, LogEventLevel.Information)
                           .MinimumLevel.Override(Constants.NetHttpHttpHandlers, LogEventLevel.Information)
                           .WriteTo.File(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                     Constants.JT_Client,
                                                     Constants.Logs,
                                                     "updater_logs.txt"),
                                         rollingInterval: RollingInterval.Day,
                                         fileSizeLimitBytes: 10_485_760,
                                         rollOnFileSizeLimit: true,
                                         retainedFileCountLimit: 7))
                    .Build();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        // The window is registered as a singleton, so this is the same instance the container
        // hands out anywhere else.
        MainWindow = _host.Services.GetRequiredService<UpdaterWindow>();
        MainWindow.Show();
        base.OnStartup(e);
    }
}
