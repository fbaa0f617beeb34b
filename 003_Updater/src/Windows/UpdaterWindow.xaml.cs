/*
 * Uses the updater view model as its data context and starts the update once the window has
 * loaded, shutting down if the context is some other type.
 */
using System.Windows;
using Updater.ViewModels;

namespace Updater.Windows;

public partial class UpdaterWindow : Window
{
    public UpdaterWindow(UpdaterWindowViewModel viewModel)
    {
        DataContext = viewModel;

        InitializeComponent();

        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is UpdaterWindowViewModel viewModel)
            await viewModel.Initialize();
        else
            Application.Current.Dispatcher.InvokeShutdown();
    }
}
