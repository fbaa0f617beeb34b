/*
 * Wraps an execute delegate and an optional predicate as a WPF ICommand; a missing predicate means
 * the command is always executable.
 */
using System;
using System.Windows.Input;

namespace JalbeDex.Presentation.Commands;

internal class RelayCommand : ICommand
{
    private readonly Action<object> _execute;
    private readonly Predicate<object> _canExecute;

    public RelayCommand(Action<object> execute) : this(execute, null)
    { }

    public RelayCommand(Action<object> execute, Predicate<object> canExecute)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public bool CanExecute(object parameter)
    {
        return _canExecute == null || _canExecute(parameter);
    }

    /// <summary>
    /// Handlers go to CommandManager.RequerySuggested, so WPF decides when CanExecute is queried
    /// again; this class has no way to raise the event itself.
    /// </summary>
    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public void Execute(object parameter)
    {
        _execute(parameter);
    }
}
