/*
 * Listens for level-trigger events from the drawing data service and, when the configuration flag
 * allows it, brings forward a tab showing the triggered currency pair. Each level is keyed by
 * pair, timestamp and price, and its key is stored once handled, so later events carrying the same
 * level are ignored. The active window is checked first; if it does not already show the pair, all
 * workspaces are scanned for the first chart or order book tab with that pair, which is then
 * activated. Levels are marked only when a matching tab is found, so otherwise they stay eligible
 * for later events.
 */
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.Presentation.SystemSpecific.StateServices;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Main;

namespace JalbeDex.Presentation.SystemSpecific;

using JalbeDex.ApplicationCore.Primitives.Models.Drawings;

/// <summary>
/// Activates the chart or order book internal tab for a currency pair when a level from
/// <see cref="DrawingDataService.LevelTriggered"/> matches that pair. Processed levels are
/// remembered so they do not trigger again.
/// </summary>
public class LevelTriggeredTabService
{
    private readonly DrawingDataService _drawingDataService;
    private readonly AppConfiguration _appConfiguration;
    private readonly ApplicationStateService _applicationStateService;
    /// <summary>
    /// Keys of handled levels; this set is never cleared here, so it grows for the life of the
    /// service.
    /// </summary>
    private readonly HashSet<LevelTriggerKey> _levelsThatOpenedTab = [];

    public LevelTriggeredTabService(
        DrawingDataService drawingDataService,
        AppConfiguration appConfiguration,
        ApplicationStateService applicationStateService)
    {
        _drawingDataService = drawingDataService;
        _appConfiguration = appConfiguration;
        _applicationStateService = applicationStateService;
        // Subscribes in the constructor, so the handler is active as soon as the service is
        // created.
        _drawingDataService.LevelTriggered += OnLevelTriggered;
    }

    private void OnLevelTriggered(
        object? sender,
        (
            CurrencyPair CurrencyPair,
            IReadOnlyList<GenericLevel> Levels,
            bool IsIncomingFinal,
            bool IsOutGoingFinal,
            int resultCode
        ) args)
    {
        // The flag is read on every event, so changing it takes effect without resubscribing.
        if (!_appConfiguration.WorkspaceGenericConfiguration.EnableLevelTriggeredTabOpen)
            return;

        CurrencyPairKey currentPairKey = args.CurrencyPair.ToCurrencyPairKey;
        // Drops levels already handled for this pair; if none remain, nothing happens.
        List<GenericLevel> levelsToProcess = args.Levels
            .Where(l => !_levelsThatOpenedTab.Contains(new LevelTriggerKey(currentPairKey, l.TimeStamp, l.Price)))
            .ToList();
        if (levelsToProcess.Count == 0)
            return;

        // First: if the active window already shows the pair, only mark the levels.
        foreach ((var window, WorkspaceManagerViewModel? workspaceManager) in _applicationStateService
                     .GetWorkspaceWindows())
        {
            // Only the active window is considered. Any mismatch below breaks out of this loop
            // entirely and falls through to the full scan.
            if (!window.IsActive) continue;
            if (workspaceManager.ActiveWorkspaceTab is not WorkspaceTabViewModel activeWorkspace) break;
            if (activeWorkspace.ActiveInternalTab is not InternalTabViewModel activeInternal) break;
            // Unlike the scan below, this check accepts any instrument content, not just chart or
            // order book tabs.
            if (activeInternal.CurrentContentViewModel is not InstrumentViewModelBase instrumentVm
                || !Equals(args.CurrencyPair, instrumentVm.SelectedCurrencyPair))
                break;

            MarkLevelsAsProcessed(args.CurrencyPair, levelsToProcess);
            return;
        }

        // Second: look through all workspaces for a chart or order book tab with the pair.
        foreach ((var window, WorkspaceManagerViewModel? workspaceManager) in _applicationStateService
                     .GetWorkspaceWindows())
        {
            foreach (WorkspaceTabViewModel workspace in workspaceManager.WorkspaceTabs.OfType<WorkspaceTabViewModel>())
            {
                foreach (InternalTabViewModel internalTab in workspace.InternalDocuments)
                {
                    // Only chart and order book tabs qualify as targets.
                    if (internalTab.TabContentType
                            is not (InternalTabContentType.Chart
                            or InternalTabContentType.OrderBook))
                        continue;
                    if (internalTab.CurrentContentViewModel is not InstrumentViewModelBase instrumentVm
                        || !Equals(args.CurrencyPair, instrumentVm.SelectedCurrencyPair))
                        continue;

                    // If the matching tab is already the active one, the levels are just marked,
                    // with no activation.
                    if (workspaceManager.ActiveWorkspaceTab == workspace && workspace.ActiveInternalTab == internalTab)
                    {
                        MarkLevelsAsProcessed(args.CurrencyPair, levelsToProcess);
                        return;
                    }

                    // The workspace is selected before its internal tab, and the window is
                    // activated last; the first match found ends the search.
                    workspaceManager.ActiveWorkspaceTab = workspace;
                    workspace.ActiveInternalTab = internalTab;
                    window.Activate();
                    MarkLevelsAsProcessed(args.CurrencyPair, levelsToProcess);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// HashSet.Add ignores keys that are already present, so marking the same level twice is
    /// harmless.
    /// </summary>
    private void MarkLevelsAsProcessed(CurrencyPair currencyPair, IEnumerable<GenericLevel> levels)
    {
        CurrencyPairKey pairKey = currencyPair.ToCurrencyPairKey;
        foreach (GenericLevel level in levels)
            _levelsThatOpenedTab.Add(new LevelTriggerKey(pairKey, level.TimeStamp, level.Price));
    }
}
