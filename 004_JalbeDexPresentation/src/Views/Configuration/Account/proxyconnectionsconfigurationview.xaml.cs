/*
 * Code-behind for the proxy connections settings: a proxy mode change in a row's ComboBox is
 * passed to the view model's ChangeProxyModeCommand together with that row's
 * ProxyConfigurationModel.
 */
using System.Windows;
using System.Windows.Controls;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.Presentation.ViewModels.Configuration.Application;

namespace JalbeDex.Presentation.Views.Configuration.Account;

public partial class ProxyConnectionsConfigurationView
{
    public ProxyConnectionsConfigurationView() => InitializeComponent();

    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Requiring an open drop-down ignores selection changes made while it is closed, such as
        // ones set through binding.
        if (sender is not ComboBox comboBox
            || comboBox.DataContext is not ProxyConfigurationModel model
            || !comboBox.IsDropDownOpen
            || DataContext is not ProxyConnectionsConfigurationViewModel viewModel)
            return;

        viewModel.ChangeProxyModeCommand.Execute(model);
    }
}
