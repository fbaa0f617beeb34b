/*
 * Drives a floating panel that edits one chart drawing: it toggles whether the drawing can be
 * dragged, and it sets a stroke width of 1 to 5 and a stroke color, or resets both. BindToDrawing
 * sets the target, and LoadState copies the drawing's values into the combo box, the color picker
 * and the preview swatch. User edits write CustomStrokeWidth or CustomStrokeColorHex back to the
 * drawing, storing null when the value equals the default, and PersistDrawingState saves through
 * the ChartAdapter given to BindContext and then looks the drawing up again by Id. The IsBinding,
 * IsLoadingState and IsClosingColorPopup flags keep handlers quiet while the code itself is
 * setting controls. Dragging moves the panel by changing its Margin in the coordinate space of the
 * host passed to SetDragCoordinateParent, and ClampIntoParent keeps it inside that host.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ColorPicker;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.DrawingPlottables;
using System.Windows.Media;

namespace JalbeDex.Presentation.Controls.Chart;

#pragma warning disable CA1303
/// <summary>
/// The three localized properties read the translation on every access rather than caching it, so a
/// later read reflects the current language.
/// </summary>
file static class Localization
{
    internal const string DrawingLockPixelSuffix = " px";
    internal const string DrawingLockCompactSettingStyle = "CompactColorPickerStyle";
    internal const string DrawingLockFallbackStrokeHex = "#FFFFFFFF";

    internal static string DrawingLockDragging => L.Instance[TranslationKey.UIChart_DrawingLockDragging];
    internal static string DrawingLockNotDragging => L.Instance[TranslationKey.UIChart_DrawingLockNotDragging];
    internal static string DrawingLockColorResetTooltip => L.Instance[TranslationKey.UIChart_DrawingLockColorResetTooltip];
}

#pragma warning restore CA1303

public partial class DrawingLockFloatingPanel : UserControl, IDisposable
{
    // ===========================================================================
    // MEMBER VARIABLES
    // ===========================================================================

    private ChartAdapter? ChartAdapter;
    /// <summary>
    /// The drawing being edited; PersistDrawingState may replace it with the instance the adapter
    /// returns for the same Id.
    /// </summary>
    private AbstractDrawingPlottable? ActiveDrawingPlottable;
    /// <summary>
    /// Created on the first popup opening; while it is null, SetColor does nothing and the
    /// color-changed handler returns early.
    /// </summary>
    private StandardColorPicker? DrawingColorPicker;
    /// <summary>
    /// Kept so Dispose can remove the same value-changed handler it registered.
    /// </summary>
    private System.ComponentModel.DependencyPropertyDescriptor? DrawingColorPickerDescriptor;

    /// <summary>
    /// True while BindToDrawing refreshes the pin icon and tooltip, so a click routed during
    /// binding does not flip CanDrag.
    /// </summary>
    private bool IsBinding;
    /// <summary>
    /// True while code assigns the combo index or picker color, so the selection and color handlers
    /// neither write back to the drawing nor persist.
    /// </summary>
    private bool IsLoadingState;
    /// <summary>
    /// True while the popup-closed handler unchecks the toggle, so the toggle handlers do not
    /// reopen or reclose the popup.
    /// </summary>
    private bool IsClosingColorPopup;
    private bool IsDraggingPanel;
    /// <summary>
    /// The element that captured the mouse and carries the MouseMove and MouseLeftButtonUp handlers
    /// for the current drag.
    /// </summary>
    private UIElement? DraggingElement;
    /// <summary>
    /// Drag positions are computed as offsets from these start snapshots, not step by step, so the
    /// panel tracks the pointer exactly.
    /// </summary>
    private Point DragStartMouse;
    private Thickness DragStartMargin;
    /// <summary>
    /// With no host set, dragging and clamping both return without doing anything.
    /// </summary>
    private UIElement? DragCoordinateParent;

    // ===========================================================================
    // CONSTRUCTORS AND DESTRUCTORS
    // ===========================================================================

    public DrawingLockFloatingPanel()
    {
        InitializeComponent();

        // Item index i - 1 stands for width i, the mapping that ComboBoxSelectionChanged and
        // LoadState rely on.
        for (var i = 1; i <= 5; i++)
            DrawingStrokeComboBox.Items.Add(FormatStrokeLabel(i));

        Loaded += UpdateLocalization;
        SizeChanged += UpdateSizeChanged;
        IsVisibleChanged += UpdateVisibility;
    }

    public void Dispose()
    {
        // Cancels any drag and releases capture, then detaches the Loaded handler and the picker's
        // value-changed handler.
        ClearDragHandlers();
        Loaded -= UpdateLocalization;

        // The picker handler only exists once the popup has been opened at least once.
        if (DrawingColorPickerDescriptor != null && DrawingColorPicker != null)
            DrawingColorPickerDescriptor.RemoveValueChanged(DrawingColorPicker, UpdateColorPickerValueChanged);
    }

    // ===========================================================================
    // EVENT METHODS
    // ===========================================================================

    private void UpdateLocalization(object sender, RoutedEventArgs e)
    {
        ResetStrokeButton.ToolTip = Localization.DrawingLockColorResetTooltip;
        ClampIntoParent();
    }

    private void UpdateSizeChanged(object sender, SizeChangedEventArgs e) => ClampIntoParent();

    /// <summary>
    /// Hiding the panel mid-drag ends the drag, so no stale capture or MouseMove handler is left
    /// behind.
    /// </summary>
    private void UpdateVisibility(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (!IsVisible)
            ClearDragHandlers();
    }

    // ===========================================================================
    // PUBLIC METHODS
    // ===========================================================================

    internal void BindContext(ChartAdapter chartAdapter) => ChartAdapter = chartAdapter;

    public void SetDragCoordinateParent(UIElement? host) => DragCoordinateParent = host;

    /// <summary>
    /// Pin icon and tooltip are refreshed under IsBinding, and then LoadState fills the stroke
    /// controls under its own flag.
    /// </summary>
    public void BindToDrawing(AbstractDrawingPlottable drawing)
    {
        ActiveDrawingPlottable = drawing;
        IsBinding = true;

        UpdateDragHandleVisibility();
        UpdateTooltip();

        IsBinding = false;
        LoadState();
    }

    public AbstractDrawingPlottable? TargetDrawing => ActiveDrawingPlottable;

    /// <summary>
    /// Keeps Left and Top between 8 and the host size minus the panel size, leaving Right and
    /// Bottom untouched. Example: host 800x600, panel 200x100, Left 750 gives maxLeft 600, so Left
    /// becomes 600, while Left 2 becomes 8. Math.Max with 8 keeps each upper bound at or above the
    /// lower bound, as Math.Clamp requires, so a host narrower than the panel pins Left at 8.
    /// </summary>
    public void ClampIntoParent()
    {
        if (DragCoordinateParent == null) return;

        var parentWidth = DragCoordinateParent.RenderSize.Width;
        var parentHeight = DragCoordinateParent.RenderSize.Height;

        // A host that has not been laid out yet has a size near zero, and clamping against it
        // would force the margin to 8.
        if (parentWidth <= 1.0 || parentHeight <= 1.0)
            return;

        // Before the first layout ActualWidth and ActualHeight are 0, so MinWidth and at least 40
        // for the height are used instead.
        var width = ActualWidth > 1.0 ? ActualWidth : MinWidth;
        var height = ActualHeight > 1.0 ? ActualHeight : Math.Max(MinHeight, 40.0);

        var maxLeft = Math.Max(8.0, parentWidth - width);
        var maxTop = Math.Max(8.0, parentHeight - height);

        Margin = new Thickness(Math.Clamp(Margin.Left, 8.0, maxLeft), Math.Clamp(Margin.Top, 8.0, maxTop), Margin.Right, Margin.Bottom);
    }

    // ===========================================================================
    // PRIVATE METHODS
    // ===========================================================================

    private void UpdateDragHandleVisibility()
    {
        // With no drawing bound, the panel shows the draggable state; UnpinPath means dragging is
        // allowed and PinPath means it is locked.
        var dragging = ActiveDrawingPlottable?.CanDrag ?? true;
        UnpinPath.Visibility = dragging ? Visibility.Visible : Visibility.Collapsed;
        PinPath.Visibility = dragging ? Visibility.Collapsed : Visibility.Visible;
    }

    private void UpdateTooltip()
    {
        if (ActiveDrawingPlottable == null)
        {
            PinToggleButton.ToolTip = null;

            return;
        }

        PinToggleButton.ToolTip =ActiveDrawingPlottable.CanDrag ? Localization.DrawingLockDragging : Localization.DrawingLockNotDragging;
    }

    private void UpdatePinToggleButtonClick(object sender, RoutedEventArgs e)
    {
        // Ignores clicks during binding and when no drawing is bound; otherwise it flips CanDrag,
        // refreshes the icon and tooltip, and saves.
        if (IsBinding || ActiveDrawingPlottable == null) return;

        ActiveDrawingPlottable.CanDrag = !ActiveDrawingPlottable.CanDrag;
        UpdateDragHandleVisibility();
        UpdateTooltip();
        PersistDrawingState();
    }

    private void UpdateDragHandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e) => BeginPanelDrag(sender, e);

    private void UpdateColorPickerMouseLeftButtonDown(object sender, MouseButtonEventArgs e) => BeginPanelDrag(sender, e);

    /// <summary>
    /// Both the drag handle and the color picker area start a panel drag. Old handlers are cleared
    /// first so a repeated press cannot stack a second subscription. Capturing the mouse keeps
    /// MouseMove arriving when the pointer leaves the element, and marking the event handled keeps
    /// the press from reaching the controls underneath.
    /// </summary>
    private void BeginPanelDrag(object sender, MouseButtonEventArgs e)
    {
        if (DragCoordinateParent == null) return;

        ClearDragHandlers();

        DraggingElement = (UIElement)sender;
        IsDraggingPanel = true;
        DragStartMouse = e.GetPosition(DragCoordinateParent);
        DragStartMargin = Margin;

        DraggingElement.MouseMove += HandlePanelDragging;
        DraggingElement.MouseLeftButtonUp += HandlePanelMouseLeftButtonUp;
        DraggingElement.CaptureMouse();
        e.Handled = true;
    }

    /// <summary>
    /// Example: the drag starts with the mouse at (100,50) and the margin at Left 200, Top 80; the
    /// mouse then moves to (130,40), giving a delta of (30,-10), so the margin becomes (230,70)
    /// before clamping.
    /// </summary>
    private void HandlePanelDragging(object sender, MouseEventArgs e)
    {
        if (!IsDraggingPanel || DragCoordinateParent == null) return;

        var mousePosition = e.GetPosition(DragCoordinateParent);
        var deltaX = mousePosition.X - DragStartMouse.X;
        var deltaY = mousePosition.Y - DragStartMouse.Y;

        Margin = new Thickness(DragStartMargin.Left + deltaX, DragStartMargin.Top + deltaY, DragStartMargin.Right, DragStartMargin.Bottom);
        ClampIntoParent();
        e.Handled = true;
    }

    private void HandlePanelMouseLeftButtonUp(object sender, MouseButtonEventArgs e) => ClearDragHandlers();

    /// <summary>
    /// Can be called repeatedly; it releases capture only while the dragged element still holds it.
    /// </summary>
    private void ClearDragHandlers()
    {
        var activeElement = DraggingElement;

        if (activeElement != null)
        {
            activeElement.MouseMove -= HandlePanelDragging;
            activeElement.MouseLeftButtonUp -= HandlePanelMouseLeftButtonUp;

            if (Mouse.Captured == activeElement)
                activeElement.ReleaseMouseCapture();
        }

        DraggingElement = null;
        IsDraggingPanel = false;
    }

    /// <summary>
    /// Index 0 to 4 becomes width 1 to 5. The base width is DrawnLinesThickness rounded away from
    /// zero and clamped, so a thickness of 2.5 gives 3. Choosing 3 px then stores null so the
    /// drawing follows the configured default, while 4 px stores 4.
    /// </summary>
    private void ComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (IsLoadingState || ActiveDrawingPlottable == null) return;
        // SelectedIndex is -1 when the selection is cleared; that case and anything outside the
        // five items changes nothing.
        if (DrawingStrokeComboBox.SelectedIndex < 0 || DrawingStrokeComboBox.SelectedIndex > 4) return;

        var nextStrokeWidth = DrawingStrokeComboBox.SelectedIndex + 1;
        var baseStrokeWidth = ClampStrokeWidth(
            (int)Math.Round(ChartAdapter!.ChartGenericConfiguration.DrawnLinesThickness, MidpointRounding.AwayFromZero));

        ActiveDrawingPlottable.CustomStrokeWidth = nextStrokeWidth == baseStrokeWidth ? null : nextStrokeWidth;
        PersistDrawingState();
    }

    private static string FormatStrokeLabel(int strokeWidth) { return $"{strokeWidth}{Localization.DrawingLockPixelSuffix}"; }

    /// <summary>
    /// Builds the picker if needed and loads the current stroke color under IsLoadingState, so
    /// assigning SelectedColor is not taken as a user edit.
    /// </summary>
    private void UpdateColorPickerToggleChecked(object sender, RoutedEventArgs e)
    {
        if (IsClosingColorPopup) return;

        EnsureColorPickerInitialized();

        IsLoadingState = true;
        SetColor(GetStroke());
        IsLoadingState = false;

        ColorPickerPopup.IsOpen = true;
    }

    private void UpdateColorPickerToggleUnchecked(object sender, RoutedEventArgs e)
    {
        if (IsClosingColorPopup) return;

        ColorPickerPopup.IsOpen = false;
    }

    /// <summary>
    /// Runs when the popup closes by any route, such as a click outside it, and keeps the toggle
    /// button in step with the popup.
    /// </summary>
    private void UpdatePopupClosed(object? sender, EventArgs e)
    {
        IsClosingColorPopup = true;
        ColorPickerToggleButton.IsChecked = false;
        IsClosingColorPopup = false;
    }

    /// <summary>
    /// Clears both overrides, reloads the controls under IsLoadingState so the combo change does
    /// not write a width back, and then saves.
    /// </summary>
    private void UpdateResetStrokeClick(object sender, RoutedEventArgs e)
    {
        if (ActiveDrawingPlottable == null) return;

        ActiveDrawingPlottable.CustomStrokeWidth = null;
        ActiveDrawingPlottable.CustomStrokeColorHex = null;

        LoadState();
        PersistDrawingState();
    }

    /// <summary>
    /// Runs once; the compact style is applied only if the resource is found, and the SelectedColor
    /// change is observed through a property descriptor.
    /// </summary>
    private void EnsureColorPickerInitialized()
    {
        if (DrawingColorPicker != null) return;

        DrawingColorPicker = new StandardColorPicker();
        var settingsStyle = TryFindResource(Localization.DrawingLockCompactSettingStyle) as Style;

        if (settingsStyle != null)
            DrawingColorPicker.Style = settingsStyle;

        DrawingColorPickerDescriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(PickerControlBase.SelectedColorProperty, typeof(PickerControlBase));
        // FromProperty can return null, in which case no change handler is registered.
        DrawingColorPickerDescriptor?.AddValueChanged(DrawingColorPicker, UpdateColorPickerValueChanged);
        ColorPickerContent.Content = DrawingColorPicker;
    }

    /// <summary>
    /// Selects the combo item for the effective width, syncs the picker if it exists, and repaints
    /// the preview swatch.
    /// </summary>
    private void LoadState()
    {
        if (ActiveDrawingPlottable == null) return;

        IsLoadingState = true;

        var effectiveWidth = GetEffectiveWidth(ActiveDrawingPlottable.CustomStrokeWidth);
        DrawingStrokeComboBox.SelectedIndex = effectiveWidth - 1;
        SetColor(GetStroke());
        UpdatePreview();

        IsLoadingState = false;
    }

    /// <summary>
    /// A string that ColorConverter cannot parse leaves the picker's current color as it was.
    /// </summary>
    private void SetColor(string colorHex)
    {
        if (DrawingColorPicker == null) return;

        try
        {
            DrawingColorPicker.SelectedColor = (Color)ColorConverter.ConvertFromString(colorHex);
        }
        catch
        {
        }
    }

    /// <summary>
    /// The picked color is formatted as ARGB hex and compared, normalized and ignoring case, with
    /// the theme default; a match stores null so the drawing keeps following the theme. If
    /// validation throws, the stored color stays unchanged, but the preview refresh and the save
    /// still run.
    /// </summary>
    private void UpdateColorPickerValueChanged(object? sender, EventArgs e)
    {
        if (IsLoadingState || ActiveDrawingPlottable == null || DrawingColorPicker == null) return;

        try
        {
            var selectedColorHex = FormatHex(DrawingColorPicker.SelectedColor);
            var defaultStrokeHex = NormalizeHex(GetDefaultStrokeHex());
            var normalizedSelectedHex = NormalizeHex(selectedColorHex);

            ActiveDrawingPlottable.CustomStrokeColorHex = string.Equals(normalizedSelectedHex, defaultStrokeHex, StringComparison.OrdinalIgnoreCase)
                                                              ? null
                                                              : ColorUtilities.ValidateHexString(selectedColorHex);
        }
        catch
        {
        }

        UpdatePreview();
        PersistDrawingState();
    }

    /// <summary>
    /// Produces eight uppercase hex digits as #AARRGGBB; for example A=255, R=16, G=0, B=171 gives
    /// "#FF1000AB".
    /// </summary>
    private static string FormatHex(Color color) => $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";

    /// <summary>
    /// An unparsable stroke string shows a gray swatch instead of throwing.
    /// </summary>
    private void UpdatePreview()
    {
        try
        {
            var color = (Color)ColorConverter.ConvertFromString(GetStroke());
            CurrentColorBorder.Background = new SolidColorBrush(color);
        }
        catch
        {
            CurrentColorBorder.Background = new SolidColorBrush(Colors.Gray);
        }
    }

    /// <summary>
    /// A non-blank custom color takes precedence over the theme default.
    /// </summary>
    private string GetStroke()
    {
        if (!string.IsNullOrWhiteSpace(ActiveDrawingPlottable?.CustomStrokeColorHex))
            return ColorUtilities.ValidateHexString(ActiveDrawingPlottable.CustomStrokeColorHex);

        return GetDefaultStrokeHex();
    }

    /// <summary>
    /// Reads the tools theme palette for the drawing's theme key; a missing or blank entry yields
    /// the fixed fallback hex.
    /// </summary>
    private string GetDefaultStrokeHex()
    {
        var palette = ChartAdapter!.ChartPalette.GetToolsTheme.HexDictionary;
        var colorType = ResolveThemeColorType(ActiveDrawingPlottable);

        return !palette.TryGetValue(colorType, out var defaultColor) || string.IsNullOrWhiteSpace(defaultColor)
                   ? Localization.DrawingLockFallbackStrokeHex
                   : ColorUtilities.ValidateHexString(defaultColor);
    }

    /// <summary>
    /// Triggered signal lines and signal trend lines use their own theme keys; a null drawing and
    /// any unlisted type use ChartLevel.
    /// </summary>
    private static ThemeColorType ResolveThemeColorType(AbstractDrawingPlottable? drawing)
    {
        if (drawing == null) return ThemeColorType.ChartLevel;

        return drawing.DrawingElementType switch
        {
            DrawElementType.LevelDashed => ThemeColorType.DrawingLevelPlottableFillDashed,
            DrawElementType.LevelDotted => ThemeColorType.DrawingLevelPlottableFillBranch,
            DrawElementType.SignalLine => drawing.IsTriggered ? ThemeColorType.ChartTriggeredSignalLine : ThemeColorType.ChartSignalLine,
            DrawElementType.SignalTrendLine => drawing.IsTriggered ? ThemeColorType.ChartTriggeredSignalTrendLine : ThemeColorType.ChartSignalTrendLine,
            DrawElementType.Bookmark => ThemeColorType.DrawingBookmarkTipCoreDefaultFill,
            _ => ThemeColorType.ChartLevel
        };
    }

    /// <summary>
    /// Returns an empty string for null, blank or invalid input, so the comparison in the color
    /// handler never throws; the uppercase form makes the comparison independent of case.
    /// </summary>
    private static string NormalizeHex(string? hexOrNull)
    {
        try
        {
            return string.IsNullOrWhiteSpace(hexOrNull)
                       ? string.Empty
                       : ColorUtilities.ValidateHexString(hexOrNull.Trim()).ToUpperInvariant();
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// The range 1 to 5 matches the five combo items.
    /// </summary>
    private static int ClampStrokeWidth(int strokeWidth) => Math.Clamp(strokeWidth, 1, 5);

    /// <summary>
    /// Uses the custom width if set, otherwise the configured thickness; for example 0.4 rounds to
    /// 0 and clamps to 1, and 7.2 rounds to 7 and clamps to 5.
    /// </summary>
    private int GetEffectiveWidth(float? width)
    {
        var fallbackWidth = ChartAdapter!.ChartGenericConfiguration.DrawnLinesThickness;

        return ClampStrokeWidth((int)Math.Round(width ?? fallbackWidth, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// Level drawings that carry a Level model are saved through
    /// PersistLevelPlottableModelIfApplicable, and all other drawings through SavePlottables. The
    /// drawing is then fetched again by Id, and if saving produced a different instance, the panel
    /// switches to it so that later edits reach the live object.
    /// </summary>
    private void PersistDrawingState()
    {
        if (ActiveDrawingPlottable == null) return;

        var id = ActiveDrawingPlottable.Id;

        if (ActiveDrawingPlottable is IDrawingLevelPlottable { Level: not null })
            ChartAdapter!.PersistLevelPlottableModelIfApplicable(ActiveDrawingPlottable);
        else
            ChartAdapter!.SavePlottables();

        var refreshed = ChartAdapter.FindDrawingPlottableById(id);

        if (refreshed != null && !ReferenceEquals(refreshed, ActiveDrawingPlottable))
            ActiveDrawingPlottable = refreshed;
    }
}
