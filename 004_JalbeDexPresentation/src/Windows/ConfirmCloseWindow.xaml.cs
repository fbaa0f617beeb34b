using System.Windows;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.Presentation.ViewModels.Main;

namespace JalbeDex.Presentation.Windows;

/// <summary>
/// Dialog that asks whether to close the window, the application, or nothing; the choice is read
/// from Decision after ShowDialog returns.
/// </summary>
public partial class ConfirmCloseWindow : Window
{
    public CloseWindowDecision? Decision { get; private set; }

    public ConfirmCloseWindow(ConfirmCloseViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.RequestClose += OnRequestClose;
        Closed += (_, _) => viewModel.RequestClose -= OnRequestClose;
    }

    private void OnRequestClose(object? sender, (CloseWindowDecision? Decision, bool DialogResult) e)
    {
        Decision = e.Decision;
        DialogResult = e.DialogResult;
    }
}
