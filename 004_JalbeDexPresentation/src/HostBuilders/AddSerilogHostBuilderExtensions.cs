/*
 * Replaces the host's logging with Serilog, building the logger entirely from the host
 * configuration, and returns the builder for chaining.
 */
using Microsoft.Extensions.Hosting;
using Serilog;

namespace JalbeDex.Presentation.HostBuilders
{
    public static class AddSerilogHostBuilderExtensions
    {
        public static IHostBuilder AddSerilog(this IHostBuilder host)
        {
            host.UseSerilog((hostingContext, loggerConfiguration) =>
            {
                loggerConfiguration
                    .ReadFrom.Configuration(hostingContext.Configuration);
            });
            return host;
        }
    }
}
