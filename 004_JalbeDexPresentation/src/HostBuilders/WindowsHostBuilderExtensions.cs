/*
 * ConfigureAllWindows runs the per-window step for ChartViewModel, then the singleton-window step,
 * and returns the same collection for chaining; ConfigureWindow accepts only ViewModelBase types.
 */
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Main;
using Microsoft.Extensions.DependencyInjection;

namespace JalbeDex.Presentation.HostBuilders;

public static class WindowsHostBuilderExtensions
{
    public static IServiceCollection ConfigureAllWindows(this IServiceCollection services)
    {
        ConfigureWindow<ChartViewModel>(services);

        RegisterSingletonWindows(services);

        return services;
    }

    public static void RegisterSingletonWindows(IServiceCollection services)
    {
    }

    private static void ConfigureWindow<TWindowViewModel>(IServiceCollection services)
        where TWindowViewModel : ViewModelBase
    {
    }
}
