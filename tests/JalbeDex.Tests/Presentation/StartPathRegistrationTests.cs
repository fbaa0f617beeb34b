using System.IO;
using JalbeDex.ApplicationCore.Entities;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.Presentation.HostBuilders;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.ViewModels.Base;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace JalbeDex.Tests.Presentation;

public class StartPathRegistrationTests
{
    // The container App builds from its host builders, checked on build: each registered class must find every service its
    // constructor takes. AddUtils/AddViews/AddValidators load WPF types as soon as they run, so they stay out; App's own User,
    // AddViews' dock service and AddUtils' search helpers are registered as App, AddViews and AddUtils do. Registrations built
    // on WPF types fail to load here; any other failure is a missing registration.
    [Fact]
    public void HostBuildersRegisterEveryServiceTheConstructorsTake()
    {
        IHostBuilder builder = Host.CreateDefaultBuilder()
            .ConfigureServices(services =>
            {
                services.AddSingleton<User>();
                services.AddSingleton(_ => DockManagerService.Instance);
                services.AddSingleton<IDockManagerService>(_ => DockManagerService.Instance);
                services.AddTransient<SymbolSearchHelper>();
                services.AddTransient<TextSearchHelper>();
            })
            .AddConfiguration()
            .AddServices()
            .AddHttpUtilities()
            .AddStates()
            .AddViewModels()
            .UseDefaultServiceProvider(options => options.ValidateOnBuild = true);

        Exception? failure = Record.Exception(() => builder.Build().Dispose());

        IEnumerable<Exception> failures = failure is AggregateException aggregate ? aggregate.InnerExceptions : failure is null ? [] : [failure];
        List<string> missing = failures.Where(e => !IsWpfLoadFailure(e)).Select(e => e.Message).ToList();
        Assert.True(missing.Count == 0, string.Join("\n", missing));
    }

    private static bool IsWpfLoadFailure(Exception exception)
    {
        for (Exception? e = exception; e is not null; e = e.InnerException)
        {
            if (e is FileNotFoundException or FileLoadException
                && (e.Message.Contains("PresentationFramework") || e.Message.Contains("PresentationCore")
                    || e.Message.Contains("WindowsBase") || e.Message.Contains("System.Xaml")))
                return true;
        }
        return false;
    }
}
