/*
 * Code-behind for a WPF user control that sends raw mouse and keyboard input to its
 * HotkeysConfigurationViewModel, in both tunnelling and bubbling handlers. Mouse buttons and wheel
 * deltas are turned into keys by DeviceHelper.GetMouseKey. Mouse events are stopped only while the
 * view model reports IsCapturingKeys, but key events are always marked handled once that view
 * model is present. Every override calls its base afterwards.
 */
using System.Windows.Controls;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.Presentation.ViewModels.Configuration.Application;
namespace JalbeDex.Presentation.Views.Configuration.Application
{
public partial class HotkeysConfigurationView : UserControl
    {
        public HotkeysConfigurationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marks the click handled only while keys are being captured, so outside capture ordinary
        /// clicks still reach child controls.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (DataContext is HotkeysConfigurationViewModel viewModel)
            {
                viewModel.OnMouseDown(DeviceHelper.GetMouseKey(e.ChangedButton));
                e.Handled = viewModel.IsCapturingKeys;
            }

            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            if (DataContext is HotkeysConfigurationViewModel viewModel)
            {
                viewModel.OnMouseUp(DeviceHelper.GetMouseKey(e.ChangedButton));
                e.Handled = viewModel.IsCapturingKeys;
            }

            base.OnPreviewMouseUp(e);
        }

        /// <summary>
        /// Wheel events go through the GetMouseKey overload that takes the signed Delta rather than
        /// a button.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            if (DataContext is HotkeysConfigurationViewModel viewModel)
            {
                viewModel.OnMouseWheel(DeviceHelper.GetMouseKey(e.Delta));
                e.Handled = viewModel.IsCapturingKeys;
            }

            base.OnPreviewMouseWheel(e);
        }

        /// <summary>
        /// Marking every key handled here keeps child controls from acting on keys meant to be
        /// recorded as a hotkey.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (DataContext is HotkeysConfigurationViewModel viewModel)
            {
                viewModel.OnKeyDown(e);
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Runs only for a key not already handled, so a key the preview override has passed on is
        /// not sent to the view model again.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (!e.Handled)
            {
                if (DataContext is HotkeysConfigurationViewModel viewModel)
                {
                    viewModel.OnKeyDown(e);
                    e.Handled = true;
                }
            }

            base.OnKeyDown(e);
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (DataContext is HotkeysConfigurationViewModel viewModel)
            {
                viewModel.OnKeyUp(e);
                e.Handled = true;
            }

            base.OnPreviewKeyUp(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (!e.Handled)
            {
                if (DataContext is HotkeysConfigurationViewModel viewModel)
                {
                    viewModel.OnKeyUp(e);
                    e.Handled = true;
                }
            }

            base.OnKeyUp(e);
        }
    }
}
