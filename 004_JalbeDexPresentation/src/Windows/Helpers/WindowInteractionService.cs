/*
 * Turns global hotkey actions into application-wide effects: closing positions, centering or
 * resizing order books, toggling workspace panels, cycling or closing workspace tabs, and changing
 * order book precision across the active workspace. The base class is built from the global
 * hotkeys group, and the public mouse methods pass input on to it. Workspace-scoped actions depend
 * on WorkspaceManagerViewModel being set and do nothing while it is null.
 */
using System.Windows;
using System.Windows.Input;
using Dragablz;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Main;
using JalbeDex.Presentation.ViewModels.OrderBook;
using JalbeDex.Presentation.ViewModels.Screener;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Resources.AvalonDock;
using JalbeDex.Presentation.SystemSpecific;


namespace JalbeDex.Presentation.Windows.Helpers;
public class WindowInteractionService : UnifiedInteractionBase
{
    private readonly AppConfiguration _appConfiguration;
    private readonly TradeService _tradeService;
    protected readonly IHandlingNotificationManager NotificationManager;
    private readonly SharedOrderBookAdapter _sharedOrderBookAdapter;
    private readonly DockManagerService _dockManagerService;

    // Reference to the active workspace manager
    public WorkspaceManagerViewModel WorkspaceManagerViewModel { get; set; }

    public WindowInteractionService(
        AppConfiguration appConfiguration, TradeService tradeService, IHandlingNotificationManager notificationManager, DockManagerService dockManagerService) : base(appConfiguration.HotKeysConfiguration.GlobalHotkeysGroup)
    {
        _appConfiguration = appConfiguration;
        _tradeService = tradeService;
        NotificationManager = notificationManager;
        // Centering and forced centering go through this shared adapter rather than through any
        // single order book view model.
        _sharedOrderBookAdapter = SharedOrderBookAdapter.Instance(appConfiguration);
        _dockManagerService = dockManagerService;
        // Called last, so registration runs with every field of this class already assigned.
        InitializedRegistries();
    }

    protected override void ExecuteActionCore(HotkeyAction action)
    {
        switch (action)
        {
            // Positions are closed first; open orders are also cancelled only when the
            // configuration flag is on.
            case HotkeyAction.CloseAllPositions:
                _tradeService.CloseAllPositions();
                if (_appConfiguration.OrderBookGenericConfiguration.CloseOrdersViaClosePositionButton)
                    _tradeService.CancelAllOrders();
                break;

            case HotkeyAction.CenterOrderBook:
                // With no centering handler attached, the hotkey does nothing.
                _sharedOrderBookAdapter.OnCenteringOrderBook?.Invoke();
                break;

            case HotkeyAction.ExpandOrderBooksByLayout:
                // Needs the active tab to be an ITabViewModel with a dock manager registered under
                // its Guid; otherwise the hotkey is ignored.
                if (WorkspaceManagerViewModel?.ActiveWorkspaceTab is ITabViewModel activeWs
                    && _dockManagerService.TryGetDockManager(activeWs.Guid, out var dm)
                    && dm is not null)
                    AvalonDockLayoutUtils.AlignOrderBooksByWidth(dm);
                break;

            case HotkeyAction.ToggleBottomPanelVisibility:
                // Each toggle inverts a shared workspace configuration flag, so pressing the
                // hotkey twice restores the previous state.
                _appConfiguration.WorkspaceGenericConfiguration.IsBottomPanelHidden =
                    !_appConfiguration.WorkspaceGenericConfiguration.IsBottomPanelHidden;
                break;

            case HotkeyAction.ToggleTitleBarVisibility:
                _appConfiguration.WorkspaceGenericConfiguration.IsTitleBarHidden =
                    !_appConfiguration.WorkspaceGenericConfiguration.IsTitleBarHidden;
                break;

            case HotkeyAction.ToggleAllChartsTopPanelVisibility:
                _appConfiguration.WorkspaceGenericConfiguration.IsChartTopPanelGloballyHidden =
                    !_appConfiguration.WorkspaceGenericConfiguration.IsChartTopPanelGloballyHidden;
                break;

            case HotkeyAction.CloseHoveredWorkspace:
                // Acts on the tab under the mouse, not the selected one; a hovered tab with no
                // Parent is left open.
                if (FindHoveredWorkspaceTab() is WorkspaceTabViewModel hoveredWorkspaceTab)
                    hoveredWorkspaceTab.Parent?.DeleteWorkspace(hoveredWorkspaceTab);

                break;

            case HotkeyAction.SwitchToNextWorkspace:
                SwitchActiveWorkspace(direction: 1);
                break;

            case HotkeyAction.SwitchToPreviousWorkspace:
                SwitchActiveWorkspace(direction: -1);
                break;

            case HotkeyAction.ApplyOrderBookCompressionToWorkspace:
                ApplyOrderBookCompressionToActiveWorkspace();
                break;

            case HotkeyAction.IncreaseDynamicPrecision:
                ChangeDynamicPrecisionInActiveWorkspace(+1);
                break;

            case HotkeyAction.DecreaseDynamicPrecision:
                ChangeDynamicPrecisionInActiveWorkspace(-1);
                break;

            case HotkeyAction.IncreaseQuickOrderSize:
            case HotkeyAction.DecreaseQuickOrderSize:
            case HotkeyAction.ChaseOrderWithSmartStep:
                // These actions are forwarded to whichever spreadsheet interaction was used last,
                // and are dropped if there is none.
                if (SharedControlInteraction.Instance().LastSpreadsheetInteraction is { } local_spreadSheetInteractionBase)
                    local_spreadSheetInteractionBase.ExecuteActionExternal(action);
                break;

            default:
                break;
        }
    }

    protected override void RegisterInternalHoldActions(Dictionary<HotkeyAction, Action<bool>> holdActions)
    {

        // Forced centering mirrors the hold state passed in, so it stays on only while that state
        // is true.
        holdActions[HotkeyAction.ForceCenteringOrderBooks] = state =>
        {
            _sharedOrderBookAdapter.IsForcedCentering = state;
        };
    }

    public void OnMouseDown(MouseButtonEventArgs e) => MouseDown(e);
    public void OnMouseUp(MouseButtonEventArgs e) => MouseUp(e);
    public void OnMouseWheelVertical(int delta) => MouseWheelVertical(delta);

    private void ApplyOrderBookCompressionToActiveWorkspace()
    {
        // Only a WorkspaceTabViewModel exposes InternalDocuments, so other tab types are skipped.
        if (WorkspaceManagerViewModel?.ActiveWorkspaceTab is not WorkspaceTabViewModel activeWorkspace)
            return;

        // One configured percent is applied to every order book document in the workspace;
        // documents of other types are filtered out by OfType.
        var currentCompression = _appConfiguration.WorkspaceGenericConfiguration.AggregatedSetOrderBookCompressionPercent;

        foreach (var viewModel in activeWorkspace.InternalDocuments.Select(d => d.CurrentContentViewModel)
                                                                  .OfType<OrderBookViewModel>())
        {
            viewModel.OrderBookAdapter.ApplyDynamicPrecisionPercent(currentCompression);
        }
    }

    private void ChangeDynamicPrecisionInActiveWorkspace(int direction)
    {
        if (WorkspaceManagerViewModel?.ActiveWorkspaceTab is not WorkspaceTabViewModel activeWorkspace)
            return;

        foreach (var viewModel in activeWorkspace.InternalDocuments.Select(d => d.CurrentContentViewModel)
                                                                  .OfType<OrderBookViewModel>())
        {
            // Only the sign matters, and zero counts as a decrease.
            if (direction > 0)
                viewModel.OrderBookAdapter.IncreaseDynamicPrecision();
            else
                viewModel.OrderBookAdapter.DecreaseDynamicPrecision();

            // Sync runs after every step, once per order book.
            viewModel.OrderBookAdapter.SyncDynamicPrecision();
        }
    }

    private void SwitchActiveWorkspace(int direction)
    {
        var manager = WorkspaceManagerViewModel;
        if (manager is null)
            return;

        var tabs = manager.WorkspaceTabs;
        // With fewer than two tabs there is nothing to switch to.
        if (tabs.Count < 2)
            return;

        var currentIndex = tabs.IndexOf(manager.ActiveWorkspaceTab);
        if (currentIndex < 0)
        {
            // Selection is out of sync — fall back to the first tab.
            manager.ActiveWorkspaceTab = tabs[0];
            return;
        }

        // Adding tabs.Count keeps the operand non-negative before the modulo: with 4 tabs, index 0
        // and direction -1 give (0-1+4)%4 = 3, wrapping to the last tab, and index 3 with +1 gives
        // 4%4 = 0.
        var nextIndex = (currentIndex + direction + tabs.Count) % tabs.Count;
        manager.ActiveWorkspaceTab = tabs[nextIndex];
    }

    /// <summary>
    /// Walks up the visual tree from <see cref="Mouse.DirectlyOver"/>
    /// looking for a <see cref="DragablzItem"/> whose data context is a
    /// <see cref="WorkspaceTabViewModel"/>. Used so a "close active tab"
    /// hotkey closes the workspace tab the user is pointing at, not the
    /// currently-selected one.
    /// </summary>
    private static WorkspaceTabViewModel? FindHoveredWorkspaceTab()
    {
        // If the element under the mouse is not a DependencyObject, the loop is skipped and null
        // is returned.
        DependencyObject? current = Mouse.DirectlyOver as DependencyObject;
        while (current is not null)
        {
            if (current is DragablzItem item
                && item.DataContext is WorkspaceTabViewModel vm)
                return vm;

            // VisualTreeHelper.GetParent accepts only Visual or Visual3D, so any other element,
            // such as a content element, is climbed through the logical tree instead.
            current = current is System.Windows.Media.Visual or System.Windows.Media.Media3D.Visual3D
                ? System.Windows.Media.VisualTreeHelper.GetParent(current)
                : System.Windows.LogicalTreeHelper.GetParent(current);
        }

        // Reached when the walk hits a root without finding a workspace tab item.
        return null;
    }
}
