/*
 * Code-behind for a WPF user control that loads its XAML layout and passes drop-down selections of
 * a proxy on an availability row to the view model's command.
 */
using System.Windows.Controls;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeAvailability;
using JalbeDex.Presentation.ViewModels.Configuration.Application;
namespace JalbeDex.Presentation.Views.Configuration.Application
{
public partial class ExchangeAvailabilityConfigurationView : UserControl
    {
        public ExchangeAvailabilityConfigurationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sends the changed row to SelectedProxyChanged only when the sender is a ComboBox whose
        /// DataContext is an ExchangeAvailabilityModel, its drop-down is open and this view's
        /// DataContext is the expected view model, so selection changes made while the list is
        /// closed, such as ones set through bindings, run no command.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox { DataContext: ExchangeAvailabilityModel model } cb && 
                cb.IsDropDownOpen &&
                DataContext is ExchangeAvailabilityConfigurationViewModel viewModel)
            {
                viewModel.SelectedProxyChanged.Execute(model);
            }
        }
    }
}
