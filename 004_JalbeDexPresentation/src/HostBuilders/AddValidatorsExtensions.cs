/*
 * Scans the assembly containing this code for FluentValidation validators, registers them with the
 * host's services, and returns the builder for chaining.
 */
using FluentValidation;
using Microsoft.Extensions.Hosting;

using System.Reflection;

namespace JalbeDex.Presentation.HostBuilders;

public static class AddValidatorsExtensions
{
    public static IHostBuilder AddValidators(this IHostBuilder host)
    {
        host.ConfigureServices(services =>
        {
            services.AddValidatorsFromAssembly(Assembly.GetExecutingAssembly());
        });

        return host;
    }
}
