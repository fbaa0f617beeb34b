using System;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.ViewModels.Base;

namespace JalbeDex.Presentation.ViewModels.Main;

/// <summary>
/// Represents the ViewModel logic for confirming window closure.
/// </summary>
public class ConfirmCloseViewModel : ViewModelBase
{
    /// <summary>
    /// Gets the user's decision regarding window closure.
    /// </summary>
    public CloseWindowDecision? Decision { get; private set; }

    /// <summary>
    /// Occurs when a close-window action is requested.
    /// </summary>
    public event EventHandler<(CloseWindowDecision? Decision, bool DialogResult)> RequestClose;

    /// <summary>
    /// Gets the command executed when only the window should be closed.
    /// </summary>
    public ICommand CloseWindowCommand { get; }

    /// <summary>
    /// Gets the command executed when the entire application should be closed.
    /// </summary>
    public ICommand CloseAppCommand { get; }

    /// <summary>
    /// Gets the command executed when the close operation is canceled.
    /// </summary>
    public ICommand CancelCommand { get; }

    /// <summary>
    /// Gets a value indicating whether the window can only be closed,
    /// while keeping the application running.
    /// </summary>
    public bool CanCloseWindow { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfirmCloseViewModel"/> class.
    /// </summary>
    /// <param name="canCloseWindow">
    /// Indicates whether the current window supports closing without shutting down the application.
    /// </param>
    public ConfirmCloseViewModel(bool canCloseWindow)
    {
        // Only stored for binding; the commands below do not check it, so CloseWindowCommand still
        // runs when this is false unless the view hides or disables it.
        CanCloseWindow = canCloseWindow;
        CloseWindowCommand  = new RelayCommand(_ =>
        {
            Decision = CloseWindowDecision.CloseWindow;
            // Both close choices report a dialog result of true, so the caller tells them apart
            // only by the Decision in the tuple, not by the result.
            RequestClose?.Invoke(this, (Decision, true));
        });

        CloseAppCommand     = new RelayCommand(_ =>
        {
            Decision = CloseWindowDecision.CloseApp;
            RequestClose?.Invoke(this, (Decision, true));
        });

        CancelCommand       = new RelayCommand(_ =>
        {
            Decision = CloseWindowDecision.Cancel;
            // Cancel is the only choice that reports false, letting the dialog owner keep the
            // window open. Decision is still set, so a listener reading it afterwards sees Cancel
            // rather than null.
            RequestClose?.Invoke(this, (Decision, false));
        });
    }
}
