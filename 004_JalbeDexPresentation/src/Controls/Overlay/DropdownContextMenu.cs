/*
 * A templated dropdown that keeps a ToggleButton from the template and a ContextMenu supplied
 * through NestedContextMenu in step with the IsOpen property. Checking or unchecking the toggle
 * sets IsOpen. The IsOpen change callback then pushes placement, offsets and the open state to the
 * menu and mirrors the state back onto the toggle. When the menu closes on its own, the Closed
 * handler clears IsOpen so the toggle unchecks. Offset changes reach an already captured menu
 * straight away, while Placement and PlacementTarget are applied only on the next IsOpen update.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace JalbeDex.Presentation.Controls.Overlay
{
    [TemplatePart(Name = PartToggleName, Type = typeof(ToggleButton))]
    [TemplatePart(Name = PartContextMenuName, Type = typeof(ContextMenu))]
    public class DropdownContextMenu : ContentControl
    {
        private const string PartToggleName = "PART_Toggle";
        private const string PartContextMenuName = "PART_ContextMenu";

        private ToggleButton? _toggle;
        private ContextMenu? _contextMenu;

        public static readonly DependencyProperty NestedContextMenuProperty =
            DependencyProperty.Register(nameof(NestedContextMenu), typeof(ContextMenu), typeof(DropdownContextMenu),
                new PropertyMetadata(null));

        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.Register(nameof(Placement), typeof(PlacementMode), typeof(DropdownContextMenu),
                new PropertyMetadata(PlacementMode.RelativePoint));

        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.Register(nameof(PlacementTarget), typeof(UIElement), typeof(DropdownContextMenu),
                new PropertyMetadata(null));

        /// <summary>
        /// Changes run OnIsOpenChanged, which is the single path that opens or closes the menu;
        /// setting the same value again raises no callback, which is what stops the toggle, menu
        /// and property from re-triggering each other.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DropdownContextMenu),
                new PropertyMetadata(false, OnIsOpenChanged));

        public static readonly DependencyProperty MaxDropDownHeightProperty =
            DependencyProperty.Register(nameof(MaxDropDownHeight), typeof(double), typeof(DropdownContextMenu),
                new PropertyMetadata(240d));

        /// <summary>
        /// Both offsets share OnOffsetChanged, which copies the pair to the captured menu, so a
        /// move while the menu is open takes effect without reopening it.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register(nameof(HorizontalOffset), typeof(double), typeof(DropdownContextMenu), new PropertyMetadata(0d, OnOffsetChanged));

        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register(nameof(VerticalOffset), typeof(double), typeof(DropdownContextMenu), new PropertyMetadata(0d, OnOffsetChanged));

        public ContextMenu? NestedContextMenu
        {
            get => (ContextMenu?)GetValue(NestedContextMenuProperty);
            set => SetValue(NestedContextMenuProperty, value);
        }

        public PlacementMode Placement
        {
            get => (PlacementMode)GetValue(PlacementProperty);
            set => SetValue(PlacementProperty, value);
        }

        public UIElement? PlacementTarget
        {
            get => (UIElement?)GetValue(PlacementTargetProperty);
            set => SetValue(PlacementTargetProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public double MaxDropDownHeight
        {
            get => (double)GetValue(MaxDropDownHeightProperty);
            set => SetValue(MaxDropDownHeightProperty, value);
        }

        public double HorizontalOffset
        {
            get => (double)GetValue(HorizontalOffsetProperty);
            set => SetValue(HorizontalOffsetProperty, value);
        }

        public double VerticalOffset
        {
            get => (double)GetValue(VerticalOffsetProperty);
            set => SetValue(VerticalOffsetProperty, value);
        }

        static DropdownContextMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropdownContextMenu),
                new FrameworkPropertyMetadata(typeof(DropdownContextMenu)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _toggle = GetTemplateChild(PartToggleName) as ToggleButton;
            // The menu is read from NestedContextMenu here, not from the template, so the one in
            // use is whatever that property holds when the template is applied; if it is null,
            // UpdateContextMenuState does nothing.
            _contextMenu = NestedContextMenu;

            if (_toggle != null)
            {
                _toggle.Checked += ToggleOnChecked;
                _toggle.Unchecked += ToggleOnUnchecked;
            }

            if (_contextMenu != null)
            {
                _contextMenu.Opened += ContextMenu_Opened;
                _contextMenu.Closed += ContextMenu_Closed;
            }

            // Applies an IsOpen value that was set before the template existed, since the change
            // callback had no menu to act on then.
            UpdateContextMenuState(IsOpen);
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DropdownContextMenu control)
            {
                bool newValue = (bool)e.NewValue;
                control.UpdateContextMenuState(newValue);
            }
        }

        private static void OnOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DropdownContextMenu control && control._contextMenu != null)
            {
                control._contextMenu.HorizontalOffset = control.HorizontalOffset;
                control._contextMenu.VerticalOffset = control.VerticalOffset;
            }
        }

        /// <summary>
        /// Placement and PlacementTarget are copied on every call, so a change to them shows up at
        /// the next open or close rather than at once.
        /// </summary>
        private void UpdateContextMenuState(bool open)
        {
            if (_contextMenu == null) return;

            _contextMenu.Placement = Placement;
            // With no PlacementTarget set, the menu is positioned relative to this control.
            _contextMenu.PlacementTarget = PlacementTarget ?? this;
            _contextMenu.HorizontalOffset = HorizontalOffset;
            _contextMenu.VerticalOffset = VerticalOffset;
            _contextMenu.IsOpen = open;

            // Only writes the toggle when it differs. For example, a check sets IsOpen to true,
            // and arriving here the toggle is already checked, so no second Checked event fires.
            if (_toggle != null && _toggle.IsChecked != open)
            {
                _toggle.IsChecked = open;
            }
        }

        private void ToggleOnChecked(object sender, RoutedEventArgs e)
        {
            IsOpen = true;
        }

        private void ToggleOnUnchecked(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Covers a menu closed by the menu itself, for example by a click outside it: the toggle
        /// is still checked, so IsOpen becomes false and UpdateContextMenuState unchecks it. When
        /// the close came from unchecking, the toggle is already false and this does nothing.
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            if (_toggle?.IsChecked == true)
            {
                IsOpen = false;
            }
        }
    }
}
