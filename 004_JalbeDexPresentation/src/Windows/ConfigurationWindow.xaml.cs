using System.Windows;
using JalbeDex.DataAccessLayer.Managers;

namespace JalbeDex.Presentation.Windows;

/// <summary>
/// Hosts the configuration view for the application, chart, order book or screener configuration
/// view model set by WindowManager; the configuration is saved when the window closes.
/// </summary>
public partial class ConfigurationWindow : Window
{
    private readonly AppConfigurationManager _appConfigurationManager;

    public ConfigurationWindow(AppConfigurationManager appConfigurationManager)
    {
        InitializeComponent();
        _appConfigurationManager = appConfigurationManager;
        Closed += OnClosed;
    }

    /// <summary>
    /// Replaces the shown configuration; the previous view model is disposed.
    /// </summary>
    public void SetDataContext(object dataContext)
    {
        if (DataContext is IDisposable previous && !ReferenceEquals(previous, dataContext))
            previous.Dispose();

        DataContext = dataContext;
    }

    private async void OnClosed(object? sender, EventArgs e)
    {
        Closed -= OnClosed;
        if (DataContext is IDisposable disposable)
            disposable.Dispose();

        await _appConfigurationManager.SaveAsync();
    }
}
