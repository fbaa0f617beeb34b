using JalbeDex.Presentation.ViewModels.Base;

namespace JalbeDex.Presentation.State.Navigators;

/// <summary>
/// Holds the view model currently shown and tells when it changes.
/// </summary>
public interface INavigator
{
    ViewModelBase? CurrentViewModel { get; set; }

    event Action? StateChanged;
}

/// <summary>
/// Navigator of the authentication window (one for the application).
/// </summary>
public interface IGlobalNavigator : INavigator
{
}

/// <summary>
/// Navigator of one internal tab (one per tab).
/// </summary>
public interface ILocalNavigator : INavigator
{
}
