/*
 * WpfPlot subclass used as a bare drawing surface: all four axes and the benchmark are hidden, and
 * ScottPlot's built-in user action responses are cleared. Mouse, wheel and key events are then
 * forwarded to the BaseCommonInteraction a derived class supplies at initialisation. Mouse
 * positions are converted to both raw and DPI-scaled coordinates. Key events are forwarded only
 * while the pointer is over the plot, which is why entering re-checks pressed keys. Height changes
 * call the SetYSpanRule hook, and every size change then calls RenderSizeChangedReaction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using ScottPlot;
using ScottPlot.WPF;
using Keyboard = System.Windows.Input.Keyboard;

namespace JalbeDex.Presentation.Controls.CommonWpfPlot;

public abstract class BaseCommonWpfPlot : WpfPlot
{
    /// <summary>
    /// The last height passed to SetYSpanRule; it stays null until the first size change, and that
    /// first change always calls the hook.
    /// </summary>
    protected double? SavedHeight;
    protected double? SavedWidth;
    
    /// <summary>
    /// Must be assigned by a derived class through the init accessor, because every event override
    /// reads it without a null check.
    /// </summary>
    private readonly BaseCommonInteraction _baseCommonInteraction;
    
    public Action? RenderSizeChangedReaction;
    
    protected BaseCommonWpfPlot()
    {
        MinWidth = 12;
        
        FocusVisualStyle = null;
        
        Plot.Axes.Left.IsVisible = false;
        Plot.Axes.Bottom.IsVisible = false;
        Plot.Axes.Top.IsVisible = false;
        Plot.Axes.Right.IsVisible = false;
        
        Plot.Axes.SetLimits(0, PlotUtilities.EdgeValue);
        
        Plot.Benchmark.IsVisible = false;
        
        // Removes ScottPlot's default mouse and keyboard navigation, so the overrides below are
        // the only input handling.
        UserInputProcessor.UserActionResponses.Clear();
    }

    protected BaseCommonInteraction BaseCommonInteraction
    {
        get => _baseCommonInteraction;
        init => _baseCommonInteraction = value;
    }
    
    protected override void OnMouseEnter(MouseEventArgs e)
    {
        base.OnMouseEnter(e);
        
        // Key events are dropped while the pointer is elsewhere, so the pressed-key state is
        // re-read on entry.
        BaseCommonInteraction.CheckPressedKeys();
        CheckKeyboardFocus();

        BaseCommonInteraction.MouseEnter();
    }
    
    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        
        BaseCommonInteraction.MouseLeave();
    }
    
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        
        var dpiMousePosition = GetDpiMousePosition(e);
        BaseCommonInteraction.MouseDown(dpiMousePosition, e);
        
        // The second click of a double click still sends MouseDown first; a triple click has
        // ClickCount 3 and sends no double click.
        if (e.ClickCount is 2)
        {
            BaseCommonInteraction.MouseDoubleClick(dpiMousePosition, e);
        }
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        base.OnMouseUp(e);
        
        var dpiMousePosition = GetDpiMousePosition(e);
        BaseCommonInteraction.MouseUp(dpiMousePosition, e);
    }
    
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        
        var dpiMousePosition = GetDpiMousePosition(e);
        BaseCommonInteraction.OnMouseMove(dpiMousePosition, e);
    }
    
    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);
        
        BaseCommonInteraction.MouseWheelVertical(e.Delta);
    }
    
    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Returns without calling base, so neither WpfPlot nor the interaction sees keys while the
        // pointer is outside.
        if (!IsMouseOver)
        {
            return;
        }
        
        BaseCommonInteraction.KeyDown(e.Key);
    }
    
    protected override void OnKeyUp(KeyEventArgs e)
    {
        if (!IsMouseOver)
        {
            return;
        }
        
        BaseCommonInteraction.KeyUp(e.Key);
    }
    
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        // For example, with 300 saved, a resize to 400 while hidden is skipped, and a later
        // visible change back to 300 is also skipped because it equals the saved value.
        if (SavedHeight is null
            || (IsVisible && sizeInfo.HeightChanged && sizeInfo.NewSize.Height != SavedHeight))
        {
            SavedHeight = sizeInfo.NewSize.Height;
            SetYSpanRule(sizeInfo.NewSize.Height);
        }

        base.OnRenderSizeChanged(sizeInfo);
        
        RenderSizeChangedReaction?.Invoke();
    }
    
    private DpiMousePosition GetDpiMousePosition(MouseEventArgs args)
    {
        // The position is in device-independent units; it is multiplied by the DPI scale for the
        // pixel values the plot uses.
        var pos = args.MouseDevice.GetPosition(this);
        DpiScale dpi = VisualTreeHelper.GetDpi(this);
        
        var dpiMousePosition = new DpiMousePosition((float)pos.X,
                                                    (float)pos.Y,
                                                    (float)(pos.X * dpi.DpiScaleX),
                                                    (float)(pos.Y * dpi.DpiScaleY));

        return dpiMousePosition;
    }
    
    protected virtual void SetYSpanRule(double height)
    {
    }
    
    protected virtual void CheckKeyboardFocus()
    {
        if (IsKeyboardFocused)
        {
            return;
        }
        
        // Focus is taken only when the pointer enters a control in the active window.
        if (Window.GetWindow(this) is { IsActive: true })
        {
            Keyboard.Focus(this);
        }
    }

    public virtual void ApplyThemeColors()
    {
    }
    
    /// <summary>
    /// Shouldn't ever be used public ally.
    /// Public ally used only for quick fix
    /// </summary>
    public void CheckPressedKeys()
    {
        // Unlike OnMouseEnter, this does nothing while the pointer is outside the plot.
        if (!IsMouseOver)
        {
            return;
        }

        BaseCommonInteraction.CheckPressedKeys();
        CheckKeyboardFocus();
    }

    /// <summary>
    /// Replaces every plottable, so an empty call clears the plot; no refresh is triggered.
    /// </summary>
    public void UpdatePlottables(params IReadOnlyList<IPlottable> plottables)
    {
        Plot.PlottableList.Clear();
        Plot.PlottableList.AddRange(plottables);
    }
    
    public override void Refresh()
    {
        // A refresh requested while hidden is skipped, not queued.
        if (IsVisible)
        {
            base.Refresh();
        }
    }
}
