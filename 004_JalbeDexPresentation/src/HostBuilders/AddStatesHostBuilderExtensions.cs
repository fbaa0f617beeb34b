/*
 * Registers navigator, authenticator and full-screen state services with the host's container, and
 * returns the same builder so calls can be chained.
 */
using JalbeDex.ApplicationCore.Services;
using JalbeDex.Presentation.State.Authenticators;
using JalbeDex.Presentation.State.Navigators;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace JalbeDex.Presentation.HostBuilders;

public static class AddStatesHostBuilderExtensions
{
    public static IHostBuilder AddStates(this IHostBuilder host)
    {
        host.ConfigureServices(services => 
        {
            services.AddTransient<ILocalNavigator, Navigator>();
            // Navigator backs both interfaces as separate registrations: each ILocalNavigator
            // resolve gets a new instance, while IGlobalNavigator always yields one shared
            // instance.
            services.AddSingleton<IGlobalNavigator, Navigator>();
            services.AddSingleton<IAuthenticator, Authenticator>();
            services.AddTransient<JalbeDex.ApplicationCore.Primitives.Interfaces.State.IFullScreenModeManager, JalbeDex.Presentation.SystemSpecific.StateServices.FullScreenModeManager>();
        });

        return host;
    }
}
