/*
 * Switches between the authentication and main windows and opens configuration and chart windows.
 * Parent view models are passed as object, and an optional renavigator named beforeShowRenavigator
 * may accompany the switch to authentication.
 */
using JalbeDex.ApplicationCore.Services.State;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;

public interface IWindowManager
{
    void SwitchToAuthenticationWindow(IRenavigator? beforeShowRenavigator = null);
    void SwitchToMainWindow();
    void ShowOrderBookConfigurationWindow(object parentViewModel);

    void ShowScreenerConfigurationWindow(object parentViewModel);

    void ShowChartConfigurationWindow(object parentViewModel);
    void ShowApplicationConfigurationWindow();
    void ShowOrderBookChartWindow(object parentViewModel);
}
