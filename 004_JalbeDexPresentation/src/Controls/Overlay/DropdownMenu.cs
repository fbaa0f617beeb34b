/*
 * A templated dropdown built from a Popup and a ToggleButton found in the template. While the
 * popup is open the toggle is disabled, and it is enabled again on close. Each opening runs
 * OpenedCommand, using the DataContext when no parameter is given. On the first opening it walks
 * the popup content's logical tree for an element named PART_ClosePopup, and hooks the buttons and
 * item lists inside that element to clear IsOpen. This class never sets the popup's IsOpen itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace JalbeDex.Presentation.Controls.Overlay
{
    [TemplatePart(Name = PartPopupName, Type = typeof(Popup))]
    [TemplatePart(Name = PartToggleName, Type = typeof(ToggleButton))]
    public class DropdownMenu : ContentControl
    {
        /// <summary>
        /// Names an element inside the popup content, not a template part; only controls beneath an
        /// element with this name get the close handler.
        /// </summary>
        private const string PartCloseName = "PART_ClosePopup";
        private const string PartPopupName = "PART_Popup";
        private const string PartToggleName = "PART_Toggle";

        private Popup? _popup;
        private ToggleButton? _toggle;

        public static readonly DependencyProperty OpenedCommandProperty =
            DependencyProperty.Register(nameof(OpenedCommand), typeof(ICommand), typeof(DropdownMenu),
                new PropertyMetadata(null));

        public static readonly DependencyProperty OpenedCommandParameterProperty =
            DependencyProperty.Register(nameof(OpenedCommandParameter), typeof(object), typeof(DropdownMenu),
                new PropertyMetadata(null));

        public ICommand OpenedCommand
        {
            get { return (ICommand)GetValue(OpenedCommandProperty); }
            set { SetValue(OpenedCommandProperty, value); }
        }

        public object OpenedCommandParameter
        {
            get { return GetValue(OpenedCommandParameterProperty); }
            set { SetValue(OpenedCommandParameterProperty, value); }
        }

        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.Register(nameof(Placement), typeof(PlacementMode), typeof(DropdownMenu),
                new PropertyMetadata(PlacementMode.RelativePoint));

        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.Register(nameof(PlacementTarget), typeof(UIElement), typeof(DropdownMenu),
                new PropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DropdownMenu), new PropertyMetadata(false));

        public static readonly DependencyProperty MaxDropDownHeightProperty =
            DependencyProperty.Register(nameof(MaxDropDownHeight), typeof(double), typeof(DropdownMenu),
                new PropertyMetadata(240d));

        public PlacementMode Placement
        {
            get { return (PlacementMode)GetValue(PlacementProperty); }
            set { SetValue(PlacementProperty, value); }
        }

        public UIElement? PlacementTarget
        {
            get { return (UIElement?)GetValue(PlacementTargetProperty); }
            set { SetValue(PlacementTargetProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public double MaxDropDownHeight
        {
            get { return (double)GetValue(MaxDropDownHeightProperty); }
            set { SetValue(MaxDropDownHeightProperty, value); }
        }

        static DropdownMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropdownMenu),
                new FrameworkPropertyMetadata(typeof(DropdownMenu)));
        }

        public override void OnApplyTemplate()
        {
            _popup = Template.FindName(PartPopupName, this) as Popup;
            _toggle = Template.FindName(PartToggleName, this) as ToggleButton;
            
            // All three handlers are attached only when both parts are found; without the toggle,
            // the popup gets no handlers, the command never runs and no close handlers are
            // registered.
            if (_popup != null && _toggle != null)
            {
                _popup.Closed += Popup_Closed;
                _popup.Opened += Popup_Opened;
                // Subscribed after Popup_Opened, so on the first opening OpenedCommand runs before
                // the close handlers are wired.
                _popup.Opened += Popup_OpenedFirstTime;
            }

            base.OnApplyTemplate();
        }

        private void Popup_Closed(object? sender, EventArgs e)
        {
            if (_toggle != null)
            {
                _toggle.IsEnabled = true;
            }
        }

        private void Popup_Opened(object? sender, EventArgs e)
        {
            if (_toggle != null)
            {
                _toggle.IsEnabled = false;
            }

            var command = OpenedCommand;
            // A null parameter falls back to the DataContext, so the command gets the bound item
            // without an explicit parameter binding; CanExecute is checked against that same
            // value.
            var parameter = OpenedCommandParameter ?? DataContext;

            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        /// <summary>
        /// Wiring is deferred to an actual opening and done once. Only a Child that is a
        /// FrameworkElement is searched.
        /// </summary>
        private void Popup_OpenedFirstTime(object? sender, EventArgs e)
        {
            if (_popup == null) return;

            if (_popup.Child is FrameworkElement element)
            {
                RegisterPartCloseHandler(element);
            }

            // Removing itself means later openings do not attach Item_Click again, which would
            // otherwise add a duplicate handler on each reopen.
            _popup.Opened -= Popup_OpenedFirstTime;
        }

        /// <summary>
        /// Recursive descent through logical children. Once an element named PART_ClosePopup is
        /// found, its subtree is passed to RegisterButtonClickHandler and not searched further for
        /// more named elements.
        /// </summary>
        protected virtual void RegisterPartCloseHandler(FrameworkElement element)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(element))
            {
                if (child is FrameworkElement childElement)
                {
                    if (childElement.Name == PartCloseName)
                    {
                        RegisterButtonClickHandler(childElement);
                    }
                    else if (child is FrameworkElement)
                    {
                        RegisterPartCloseHandler(childElement);
                    }
                }
            }
        }

        /// <summary>
        /// An ItemsControl gets MouseLeftButtonUp and a Button gets Click. Neither is descended
        /// into, so nested buttons inside them are not hooked; any other FrameworkElement is
        /// searched recursively.
        /// </summary>
        private void RegisterButtonClickHandler(FrameworkElement element)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(element))
            {
                if (child is ItemsControl control)
                {
                    control.MouseLeftButtonUp += Item_Click;
                }
                else if (child is Button button)
                {
                    button.Click += Item_Click;
                }
                else if (child is FrameworkElement childElement)
                {
                    RegisterButtonClickHandler(childElement);
                }
            }
        }

        /// <summary>
        /// Only clears the IsOpen property; whether the popup closes depends on what IsOpen is
        /// bound to.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
        }
    }
}
