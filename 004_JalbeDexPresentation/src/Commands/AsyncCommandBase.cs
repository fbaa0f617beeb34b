/*
 * Base for WPF commands whose work is asynchronous. Execute runs the subclass's ExecuteAsync and
 * marks the command busy while it runs, so CanExecute reports false and a second Execute is
 * ignored until the task ends. Each change of IsExecuting raises CanExecuteChanged, so bound
 * controls re-query, and also PropertyChanged.
 */
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.Presentation.Commands;

public abstract class AsyncCommandBase : NotifyPropertyChangedBase, ICommand
{
    private bool _isExecuting;
    
    protected ILogger Logger;

    protected AsyncCommandBase(ILogger<AsyncCommandBase> logger)
    {
        Logger = logger;
        Logger.LogInformation("Initialized AsyncCommandBase");
    }

    public bool IsExecuting
    {
        get => _isExecuting;

        set
        {
            // The field is set before either event fires, so handlers that call CanExecute already
            // see the new value.
            _isExecuting = value;
            Logger.LogInformation("Location: AsyncCommandBase - IsExecuting changed");
            OnCanExecuteChanged();
            OnPropertyChanged(nameof(IsExecuting));
        }
    }

    public event EventHandler CanExecuteChanged;

    /// <summary>
    /// Overrides that drop this busy check still cannot re-enter, because Execute checks
    /// IsExecuting itself.
    /// </summary>
    public virtual bool CanExecute(object? parameter)
    {
        return !IsExecuting;
    }

    /// <summary>
    /// async void because ICommand.Execute must return void. IsExecuting goes back to false
    /// when ExecuteAsync finishes, whether or not it throws.
    /// </summary>
    public async void Execute(object? parameter)
    {
        // Checked here as well because callers may invoke Execute without asking CanExecute first.
        if (IsExecuting)
        {
            Logger.LogInformation("Location: AsyncCommandBase - Attempted to accept executing command");
            return;
        }
    
        IsExecuting = true;
        try
        {
            Logger.LogInformation("Location: AsyncCommandBase -Started async executing of command");
            await ExecuteAsync(parameter);
            Logger.LogInformation("Location: AsyncCommandBase - Finished async executing of command");
        }
        finally
        {
            IsExecuting = false;
        }
    }
    
    /// <summary>
    /// Since Execute is async void, an exception from this task surfaces on the calling
    /// synchronization context after IsExecuting is reset.
    /// </summary>
    protected abstract Task ExecuteAsync(object? parameter);

    protected void OnCanExecuteChanged()
    {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
