/*
 * Registers the tab client and the symbol and text search helpers as transient services, so each
 * resolve gets a new instance, and returns the builder for chaining.
 */
using JalbeDex.Presentation.TabUtils;
using JalbeDex.Presentation.ViewModels.Base;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace JalbeDex.Presentation.HostBuilders;

public static class AddUtilsHostBuilderExtenstions
{
    public static IHostBuilder AddUtils(this IHostBuilder host)
    {
        host.ConfigureServices(services =>
        {
            services.AddTransient<MainInterTabClient>();
            services.AddTransient<SymbolSearchHelper>();
            services.AddTransient<TextSearchHelper>();
        });

        return host;
    }
}
