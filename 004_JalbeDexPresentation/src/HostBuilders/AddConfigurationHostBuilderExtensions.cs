using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Themes;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Themes;
using JalbeDex.ApplicationCore.Services.Save;
using System.Net.Http;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.Presentation.SystemSpecific;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace JalbeDex.Presentation.HostBuilders;

/// <summary>
/// Registers the application configuration, its manager and the services the configuration is
/// loaded and saved through.
/// </summary>
public static class AddConfigurationHostBuilderExtensions
{
    public static IHostBuilder AddConfiguration(this IHostBuilder host)
    {
        host.ConfigureServices((_, services) =>
        {
            services.AddSingleton<IApplicationThemeManager, ApplicationThemeManager>();
            services.AddSingleton<ISystemFontsAdder, WindowsFontsAdder>();
            services.AddSingleton<IConfigurationServiceProvider, ConfigurationServiceProvider>();
            services.AddSingleton<ThemesConfiguration>();
            services.AddSingleton<AppConfiguration>();

            // The manager syncs the configuration through the named client registered in
            // AddHttpUtilities under its own type name.
            services.AddSingleton(s => ActivatorUtilities.CreateInstance<AppConfigurationManager>(s,
                s.GetRequiredService<IHttpClientFactory>().CreateClient(nameof(AppConfigurationManager))));
        });

        return host;
    }
}
