/*
 * Keeps one current view model for both navigator roles; each assignment disposes the previous
 * one, stores the new one and raises StateChanged so listeners can show it.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.Presentation.ViewModels.Base;

namespace JalbeDex.Presentation.State.Navigators;

public class Navigator(ILogger<Navigator> logger) : IGlobalNavigator, ILocalNavigator
{
    private readonly ILogger _logger = logger;
    private ViewModelBase? _currentViewModel;

    public ViewModelBase? CurrentViewModel
    {
        get => _currentViewModel;

        set
        {
            _logger.LogInformation("Location: Navigator.CurrentViewModel - Disposed currentViewModel: {value}",
                _currentViewModel);

            _currentViewModel?.Dispose();
            _currentViewModel = value;

            // Raised after the field is updated, so handlers reading CurrentViewModel already see
            // the new value.
            StateChanged?.Invoke();

            _logger.LogInformation("Location: Navigator.CurrentViewModel - Set new value: {value}",
                _currentViewModel);
        }
    }

    public event Action? StateChanged;
}
