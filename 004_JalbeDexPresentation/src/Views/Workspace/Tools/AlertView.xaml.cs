/*
 * Code-behind for the alerts panel. It takes its AlertViewModel from the DataContext on first
 * load, toggles expansion of notification items when clicked, and starts a copy drag of an alert's
 * currency pair. A flag set on mouse down and cleared on mouse up makes a drag start only when the
 * pointer moves with the left button held after a press on an alert.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Notifications;
using JalbeDex.Presentation.ViewModels.Main.WorkspaceSidePanel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalbeDex.Presentation.Views.Workspace.Tools
{
    public partial class AlertView : UserControl
    {
        private AlertViewModel? _viewModel;
        private bool _isDraggingAlert;
        
        public AlertView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }
        
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            // A DataContext of another type makes this cast throw, while a null DataContext is
            // stored as null.
            _viewModel = (AlertViewModel)DataContext;
        }		
        
        private void NotificationItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            {
                if (sender is not FrameworkElement { DataContext: NotificationHistoryItem notification })
                    return;
        
                // Items that are not expandable ignore clicks, so IsExpanded toggles only for
                // expandable items.
                if (!notification.IsExpandable)
                    return;
        
                notification.IsExpanded = !notification.IsExpanded;
            }
      
        }
        
        private void Alert_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _isDraggingAlert = true;
        }

        private void Alert_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _isDraggingAlert = false;
        }
        
        private void Alert_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDraggingAlert || e.LeftButton != MouseButtonState.Pressed)
                return;
        
            if (sender is not FrameworkElement { DataContext: NotificationHistoryItem alert } alertElement)
                return;
				
            if (!alert.IsDraggableAlert)
				return;
				
            if (alert.CurrencyPair == null)
            	return;
     
            // DoDragDrop returns only when the drag ends; clearing the flag afterwards stops a
            // second drag from starting on the same press.
            DragDrop.DoDragDrop(alertElement, alert.CurrencyPair, DragDropEffects.Copy);
            _isDraggingAlert = false;
        }


    }
}
