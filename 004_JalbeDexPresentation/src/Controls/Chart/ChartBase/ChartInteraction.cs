using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using ScottPlot;
using System.Windows.Input;
using Key = System.Windows.Input.Key;

namespace JalbeDex.Presentation.Controls.Chart.ChartBase
{
    /// <summary>
    /// Chart-specific input manager built on top of <see cref="BaseCommonInteraction"/>.
    /// Responsibility:
    /// - disables/enables ScottPlot's native user input processor.
    /// - starts draw tools on hold via hotkeys.
    /// - delegates plain hotkeys to <see cref="HotkeysGroup"/> and routes actions to <see cref="ChartAdapter"/>.
    /// </summary>
    public class ChartInteraction : BaseCommonInteraction
    {
        private readonly ChartAdapter plotAdapter;
        private readonly IPlotControl plotControl;
        private bool isPanMode;

        /// <summary>
        /// Initializes chart-specific user input defaults and hotkey registries.
        /// </summary>
        /// <param name="plotControl">Target plot control.</param>
        /// <param name="plotAdapter">Chart adapter bridge.</param>
        /// <param name="chartControlHotkeys">Chart hotkeys registry.</param>
        public ChartInteraction(
            IPlotControl plotControl,
            ChartAdapter plotAdapter,
            HotkeysGroup chartControlHotkeys)
            : base(plotControl, chartControlHotkeys)
        {
            this.plotAdapter = plotAdapter;
            this.plotControl = plotControl;
            ConfigureUserInputDefaults();
            InitializedRegistries();
        }

        private void ConfigureUserInputDefaults()
        {
            // Right-button zoom rectangle is disabled.
            // Double-click benchmark is disabled.
            plotControl.UserInputProcessor.RightClickDragZoom(false, true, true);
            plotControl.UserInputProcessor.DoubleLeftClickBenchmark(false);
        }

        /// <summary>
        /// Enables ScottPlot native user input processing (keyboard + mouse + pans/zooms).
        /// </summary>
        public void EnableUserProcessor()
        {
            plotControl.UserInputProcessor.IsEnabled = true;
            plotControl.UserInputProcessor.Enable();
        }

        /// <summary>
        /// Disables ScottPlot native user input processing to avoid double input handling.
        /// </summary>
        public void DisableUserProcessor()
        {
            plotControl.UserInputProcessor.IsEnabled = false;
            plotControl.UserInputProcessor.Disable();
        }

        /// <summary>
        /// Checks pressed keyboard keys and triggers viewport actions.
        /// </summary>
        public override void CheckPressedKeys()
        {
            HotkeysGroup.CheckPressedKeys();
            // Hold actions run after the group has refreshed its pressed-key state, so they see
            // the current keys.
            TryExecuteKeyboardHoldAction();
            UpdateHotkeyNotification();
        }

        /// <summary>
        /// Resets pressed states when mouse exits plot area and re-enables user input if mouse mode state was active.
        /// </summary>
        public override void MouseLeave()
        {
            base.MouseLeave();
            // If the mouse leaves during a middle-button pan, no MouseUp arrives. Clearing pan
            // mode here keeps ScottPlot input from staying disabled.
            if (isPanMode)
            {
                isPanMode = false;
                EnableUserProcessor();
            }
            UpdateHotkeyNotification();
        }

        /// <inheritdoc />
        protected override void OnBeforeKeyDown(Key key)
        {
            UpdateHotkeyNotification();
        }

        /// <inheritdoc />
        protected override void OnAfterKeyUp(Key key)
        {
            UpdateHotkeyNotification();
            // Sends a key release with no mouse button, so actions that depend on the released key
            // can end.
            ExecuteActionByMouseKey(MouseKeyType.None);
        }

        /// <summary>
        /// Handles mouse up event and re-enables ScottPlot input if it was paused.
        /// </summary>
        public override void MouseUp(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
        {
            base.MouseUp(e);
            if (e.ChangedButton == MouseButton.Middle && isPanMode)
            {
                isPanMode = false;
                EnableUserProcessor();
                e.Handled = true;
            }
            // Auto-linking fires only on a plain left click: no keys are held and the left button
            // has no hotkey action of its own. A click that ends a pan or a hotkey action does not
            // trigger it.
            if (e.ChangedButton == MouseButton.Left && HotkeysGroup.PressedKeys.Count == 0 && HotkeysGroup.GetHotkeyAction(MouseKeyType.LeftClick) == HotkeyAction.None)
            {
                // The command may be unset, and then the click does nothing.
                plotAdapter.TriggerAutoLinkCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Handles mouse wheel: zoom in/out is driven by the mapped
        /// <see cref="HotkeysGroup"/> actions and marks the event as handled.
        /// </summary>
        /// <param name="e">Mouse wheel arguments.</param>
        public void OnMouseWheel(MouseWheelEventArgs e)
        {
            MouseWheelVertical(e.Delta);
            HotkeyAction action = HotkeysGroup.GetHotkeyAction(DeviceHelper.GetMouseKey(e.Delta));
            if (action is HotkeyAction.IncreaseHeatmapBaseValueMultiplier or HotkeyAction.DecreaseHeatmapBaseValueMultiplier)
            {
                e.Handled = true;
            }
        }

        public override void MouseDown(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
        {
            base.MouseDown(e);
            if (e.ChangedButton == MouseButton.Middle)
            {
                // A second middle press while panning does not disable the processor again. Pan
                // mode ends only on middle-button release or when the mouse leaves the plot.
                if (!isPanMode)
                {
                    DisableUserProcessor();
                    isPanMode = true;
                }
                e.Handled = true;
            }
        }

        /// <inheritdoc />
        public override void MouseWheelVertical(int delta)
        {
            // A wheel notch counts as a mouse key. Only a notch mapped to ZoomIn or ZoomOut is
            // handled here, and every other notch falls through to the base handler.
            HotkeyAction action = HotkeysGroup.GetHotkeyAction(DeviceHelper.GetMouseKey(delta));
            if (action is HotkeyAction.IncreaseHeatmapBaseValueMultiplier or HotkeyAction.DecreaseHeatmapBaseValueMultiplier)
            {
                // ScottPlot's processor is off while the mapped zoom runs, so the notch is not
                // also applied as a built-in zoom. It is turned back on right after.
                DisableUserProcessor();
                plotAdapter.ApplyAction(action);
                var heatMapValueNotificationManager = plotAdapter.CursorNotificationManager;
                // After each mapped zoom step the cursor notification shows the heatmap base value
                // multiplier.
                heatMapValueNotificationManager.NotificationMessage = plotAdapter.DisplayHeatmapBaseValueMultiplier;
                heatMapValueNotificationManager.HasMessage = true;
                heatMapValueNotificationManager.HandleNotificationVisibility();
                EnableUserProcessor();
                return;
            }
            base.MouseWheelVertical(delta);
        }

        /// <inheritdoc />
        protected override void ExecuteMouseWheelDefault(int delta) { /*builtin ScottPlot behavior*/ }

        /// <inheritdoc />
        protected override void ExecuteActionCore(HotkeyAction action)
        {
            if (ExecuteDrawHoldAction(action)) return;
            plotAdapter.ApplyAction(action);
        }

        /// <inheritdoc />
        protected override void RegisterInternalHoldActions(Dictionary<HotkeyAction, Action<bool>> holdActions)
        {
            // Pan mode is a hold action. It is applied while the key is down and released on key
            // up.
            holdActions[HotkeyAction.PanMode] = ExecuteHoldPanMode;
        }

        private bool ExecuteDrawHoldAction(HotkeyAction action)
        {
            if (!drawHoldActions.TryGetValue(action, out (DrawElementType elementType, bool applyDirectly) metadata)) return false;
            // While a drawing is already active or starting, a draw hotkey is consumed and no
            // second drawing begins. Returning true also keeps the action from reaching
            // ApplyAction.
            if (plotAdapter.IsDrawing || plotAdapter.IsDrawingStarted) return true;
            if (metadata.applyDirectly)
            {
                // The mouse position is read against the right axis, the axis the chart draws
                // against.
                plotAdapter.StartDraw(metadata.elementType, GetMouseCoordinates(null, plotControl.Plot.Axes.Right));
            }
            else
            {
                plotAdapter.StartContiniousDraw(metadata.elementType, GetMouseCoordinates(null, plotControl.Plot.Axes.Right));
            }
            return true;
        }

        private void UpdateHotkeyNotification()
        {
            HotkeyNotificationState notificationState = HotkeysGroup.GetNotificationState();
            var cursorNotificationManager = plotAdapter.CursorNotificationManager;
            // The multiplier is shown only while keys are held and at least one notified entry
            // maps to zoom. In every other case the message is hidden.
            if (notificationState.PressedKeysCount > 0 &&
                notificationState.Entries.Any(e => e.Action is HotkeyAction.IncreaseHeatmapBaseValueMultiplier or HotkeyAction.DecreaseHeatmapBaseValueMultiplier))
            {
                cursorNotificationManager.NotificationMessage = plotAdapter.DisplayHeatmapBaseValueMultiplier;
                cursorNotificationManager.HasMessage = true;
            }
            else 
            {
                cursorNotificationManager.HasMessage = false;
            }
            cursorNotificationManager.HandleNotificationVisibility();
        }

        /// <summary>
        /// Draw hotkeys are mapped to element types. applyDirectly true goes to StartDraw; false
        /// goes to StartContiniousDraw.
        /// </summary>
        private static readonly Dictionary<HotkeyAction, (DrawElementType elementType, bool applyDirectly)> drawHoldActions = new()
        {
            [HotkeyAction.DrawVerticalLine] = (DrawElementType.VerticalLine, true),
            [HotkeyAction.DrawLevel] = (DrawElementType.HorizontalLine, true),
            [HotkeyAction.DrawRectangle] = (DrawElementType.Rectangle, true),
            [HotkeyAction.DrawFreehand] = (DrawElementType.LongLine, false),
            [HotkeyAction.DrawTrendLine] = (DrawElementType.TrendLine, false),
            [HotkeyAction.DrawText] = (DrawElementType.Annotation, false),
        };

        /// <summary>
        /// Handles pan-mode hold action (on key down: apply pan mode; on key up: release pan mode).
        /// Registered via RegisterInternalHoldActions.
        /// </summary>
        /// <param name="isPressed">True when hotkey is pressed; False when released.</param>
        private void ExecuteHoldPanMode(bool isPressed)
        {
            if (isPressed)
            {
                plotAdapter.ApplyAction(HotkeyAction.PanMode);
            }
            else
            {
                plotAdapter.ApplyKeyUpAction(HotkeyAction.PanMode);
            }
        }
    }
}
