/*
 * Code-behind for a WPF control whose two combo-box selection handlers pass the row's
 * ApiKeyConfigurationModel to the view model's SelectedProxyStateChanged command. Both handlers
 * run the same checks and call the same command.
 */
using System.Windows;
using System.Windows.Controls;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.Presentation.ViewModels.Configuration.Application;

namespace JalbeDex.Presentation.Views.Configuration.Account;

public partial class ConnectionsConfigurationView : UserControl
{
    public ConnectionsConfigurationView()
    {
        InitializeComponent();
    }

    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The IsDropDownOpen check limits the call to picks made in the open list, so selection
        // changes made while the list is closed, such as from binding at load, do not run the
        // command.
        if (sender is ComboBox cb
            && cb.DataContext is ApiKeyConfigurationModel model
            && cb.IsDropDownOpen
            && DataContext is ConnectionsConfigurationViewModel vm)
        {
            vm.SelectedProxyStateChanged.Execute(model);
        }
    }

    private void TigerXServer_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ComboBox cb
            && cb.DataContext is ApiKeyConfigurationModel model
            && cb.IsDropDownOpen
            && DataContext is ConnectionsConfigurationViewModel vm)
        {
            vm.SelectedProxyStateChanged.Execute(model);
        }
    }
}
