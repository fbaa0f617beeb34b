/*
 * Hosts a watchlist control and wires preset renaming between a text box and the
 * WatchlistViewModel. The view model and control are taken on the first load that finds one.
 * Handlers are attached on each Loaded and detached on each Unloaded, which in turn re-arms
 * Loaded.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalbeDex.Presentation.ViewModels.Main.WorkspaceSidePanel;
using JalbeDex.Presentation.Controls.Watchlist;

namespace JalbeDex.Presentation.Views.Workspace.Tools;

/// <summary>
/// Interaction logic for WatchlistView.xaml
/// </summary>
public partial class WatchlistView : UserControl
{
    /// <summary>
    /// Set once from DataContext and kept afterwards, even if DataContext later changes.
    /// </summary>
    private WatchlistViewModel? _viewModel;
    
    public WatchlistView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        Loaded -= OnLoaded;
        
        if (_viewModel is null && DataContext is WatchlistViewModel viewModel)
        {
            _viewModel = viewModel;
            
            // Instantiate the control on the actual UI thread
            var watchlistControl = new WpfWatchlistControl(viewModel.WatchlistAdapter);
            SpreadsheetGrid.Children.Add(watchlistControl);
        }

        if (_viewModel is not null)
        {
            // Removing before adding keeps each handler attached at most once.
            _viewModel.PropertyChanged -= RenamingPropertyChanged;
            PresetNameTextBox.PreviewKeyDown -= OnPresetNameKeyDown;
            
            _viewModel.PropertyChanged += RenamingPropertyChanged;
            PresetNameTextBox.PreviewKeyDown += OnPresetNameKeyDown;
        }

        
        Unloaded += OnUnloaded;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        Unloaded -= OnUnloaded;
        
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= RenamingPropertyChanged;
            PresetNameTextBox.PreviewKeyDown -= OnPresetNameKeyDown;
        }
        
        // Re-subscribing lets the next load re-attach the handlers detached above.
        Loaded += OnLoaded;
    }

    private void OnPresetNameKeyDown(object sender, KeyEventArgs e)
    {
        if (_viewModel is null)
        {
            return;
        }

        if (e.Key == Key.Enter)
        {
            // Enter ends renaming, and Handled stops the text box from also processing the key.
            _viewModel.IsRenaming = false;
            e.Handled = true;
        }
    }

    private void RenamingPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_viewModel is null)
        {
            return;
        }
        
        if (e.PropertyName == nameof(_viewModel.IsRenaming))
        {
            // Only the switch to true acts here, moving focus into the name box; leaving rename
            // mode is ignored.
            if (_viewModel.IsRenaming)
            {
                PresetNameTextBox.Focus();
            }
        }
    }
}
