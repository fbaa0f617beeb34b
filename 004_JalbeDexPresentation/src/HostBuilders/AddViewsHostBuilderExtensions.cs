/*
 * Adds windows and the dock manager to the host's dependency-injection container. Each
 * CreateWindow<T> is registered as a singleton delegate that takes no arguments, and every call to
 * it builds a new window. The window's dependencies are resolved from the container when the
 * window is created, not when it is registered. DockManagerService.Instance is registered under
 * its concrete type and under IDockManagerService, so both resolve to the same object.
 */
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Polly;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.SystemSpecific.StateServices;
using JalbeDex.Presentation.ViewModels.Authentication;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Main;
using JalbeDex.Presentation.Windows;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.DataAccessLayer.HttpUtilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.ServerQueryServices;

namespace JalbeDex.Presentation.HostBuilders;

public static class AddViewsHostBuilderExtensions
{
    /// <summary>
    /// Registration is deferred through ConfigureServices until the host is built; the same host is
    /// returned so calls can be chained.
    /// </summary>
    public static IHostBuilder AddViews(this IHostBuilder host)
    {
        host.ConfigureServices(services =>
        {
            // The outer lambda runs once because the registration is a singleton; the returned
            // inner lambda runs on every window request.
            services.AddSingleton<CreateWindow<MainWindow>>((s) =>
            {
                // Each GetRequiredService call throws if its service isn't registered, and that
                // failure surfaces when a MainWindow is requested. Whether instances are shared
                // depends on each service's own registration.
                return () => new MainWindow(s.GetRequiredService<MainViewModel>(),
                                            s.GetRequiredService<ApplicationStateService>(),
                                            s.GetRequiredService<WindowManager>(),
                                            s.GetRequiredService<AppConfigurationManager>(),
                                            s.GetRequiredService<DrawingDataService>(),
                                            s.GetRequiredService<PriceUpdater>(),
                                            s.GetRequiredService<Windows.Helpers.WindowInteractionService>(),
                                            s.GetRequiredService<LevelTriggeredTabService>(),
                                            s.GetRequiredService<OverlayClocksManager>(),
                                            s.GetRequiredService<AppConfiguration>(),
                                            s.GetRequiredService<ILogger<MainWindow>>());
            });

            services.AddSingleton<CreateWindow<AuthenticationWindow>>((s) =>
            {
                return () => new AuthenticationWindow(s.GetRequiredService<AuthenticationViewModel>());
            });

            services.AddSingleton<CreateWindow<ConfigurationWindow>>((s) =>
            {
                return () => new ConfigurationWindow(s.GetRequiredService<AppConfigurationManager>());
            });

            // Instance is read once when the ConfigureServices callback runs, and that one object
            // backs both registrations below.
            DockManagerService dockManagerService = DockManagerService.Instance;
            services.AddSingleton(dockManagerService);
            services.AddSingleton<IDockManagerService>(dockManagerService);
        });

        return host;
    }

}
