using JalbeDex.ApplicationCore.Services.State;
using JalbeDex.Presentation.ViewModels.Base;

namespace JalbeDex.Presentation.State.Navigators;

/// <summary>
/// Provides a navigator that can navigate to a specified view model.
/// </summary>
/// <typeparam name="TViewModel">The type of view model to navigate to.</typeparam>
public class ViewModelDelegateRenavigator<TViewModel> : IRenavigator
    where TViewModel : ViewModelBase
{
    /// <summary>
    /// The shared navigator whose current view model is replaced; each renavigation disposes
    /// whatever it held before.
    /// </summary>
    private readonly IGlobalNavigator _globalNavigator;

    /// <summary>
    /// Called again on every Renavigate, so each navigation produces a fresh view model; that
    /// matters because the navigator disposes the old one.
    /// </summary>
    private readonly CreateViewModel<TViewModel> _createViewModel;

    /// <summary>
    /// Initializes a new instance of the <see cref="ViewModelDelegateRenavigator{TViewModel}"/> class.
    /// </summary>
    /// <param name="globalNavigator">The global navigator.</param>
    /// <param name="createViewModel">The delegate to create the view model.</param>
    public ViewModelDelegateRenavigator(IGlobalNavigator globalNavigator, CreateViewModel<TViewModel> createViewModel)
    {
        _globalNavigator = globalNavigator;
        _createViewModel = createViewModel;
    }

    /// <summary>
    /// Navigates to the specified view model.
    /// </summary>
    public void Renavigate()
    {
        // Builds the new view model before assigning it. If the factory throws, the current view
        // model is left as it was and not disposed.
        _globalNavigator.CurrentViewModel = _createViewModel();
    }
}
