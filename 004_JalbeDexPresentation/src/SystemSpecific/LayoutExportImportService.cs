/*
 * Saves the current workspace docking layouts, together with the workspace-tab, internal-tab and
 * order-book save models, into one indented JSON file, and loads such a file back into the running
 * application. Export first saves application state. On a background task it then collects each
 * workspace's layout XML through the dock manager on the UI dispatcher, serializes the result and
 * writes it. Import reads and validates the file off the UI thread. On the main thread it then
 * closes every non-main workspace window, replaces the shared save-model collections with clones
 * that carry freshly generated Guids, rewrites the ids inside each layout XML through the same
 * Guid map, and asks the main view model to reload. Outcomes and failures are reported through the
 * notification manager.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Windows;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Models.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.SessionState;
using JalbeDex.Presentation.SystemSpecific.StateServices;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Main;
using JalbeDex.Presentation.Windows;

namespace JalbeDex.Presentation.SystemSpecific;


public class LayoutExportImportService : ILayoutExportImportService
{
    /// <summary>
    /// Shared application state: import clears and replaces its collections, and export copies
    /// snapshots of them.
    /// </summary>
    private readonly ApplicationStateSaveModel _applicationStateSaveModel;
    private readonly IDockManagerService _dockManagerService;
    private readonly IHandlingNotificationManager _notificationManager;
    private readonly ILogger<LayoutExportImportService> _logger;
    private readonly ApplicationStateService _applicationStateService;

    /// <summary>
    /// Marks each property as not required, so a file that lacks a member still deserializes, with
    /// that member left null or default, instead of throwing; the null checks in
    /// ReadAndParseLayoutFile rely on this.
    /// </summary>
    private static void ClearRequiredModifier(JsonTypeInfo typeInfo)
    {
        foreach (JsonPropertyInfo? prop in typeInfo.Properties)
            prop.IsRequired = false;
    }

    /// <summary>
    /// Shared by import and export so both use the same resolver; WriteIndented only affects export
    /// output.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver
        {
            Modifiers = { ClearRequiredModifier }
        }
    };

    public LayoutExportImportService(
        ApplicationStateSaveModel applicationStateSaveModel,
        ApplicationStateService applicationStateService,
        IDockManagerService dockManagerService,
        IHandlingNotificationManager notificationManager,
        ILogger<LayoutExportImportService> logger)
    {
        _applicationStateSaveModel = applicationStateSaveModel;
        _applicationStateService = applicationStateService;
        _dockManagerService = dockManagerService;
        _notificationManager = notificationManager;
        _logger = logger;
    }

    public async Task ImportLayoutAsync(string filePath)
    {
        (LayoutFileDTO? dto, List<WorkspaceLayoutEntry>? entries, string? errorMessage) result;
        try
        {
            // File reading and JSON parsing run on the thread pool; IO errors or malformed JSON
            // surface as exceptions caught below.
            result = await Task.Run(() => ReadAndParseLayoutFile(filePath));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Import layout failed");
            Executor.UseMainThread(() =>
                _notificationManager.ShowNotification(
                    "Import layout",
                    $"Import failed: {ex.Message}",
                    NotificationType.Error));
            return;
        }

        // Validation failures reported by ReadAndParseLayoutFile come back as a message rather
        // than an exception.
        if (result.errorMessage != null)
        {
            Executor.UseMainThread(() =>
                _notificationManager.ShowNotification(
                    "Import layout",
                    result.errorMessage,
                    NotificationType.Error));
            return;
        }

        LayoutFileDTO? dto = result.dto;
        List<WorkspaceLayoutEntry>? entries = result.entries;
        if (dto == null || entries == null)
        {
            Executor.UseMainThread(() =>
                _notificationManager.ShowNotification(
                    "Import layout",
                    "Something went wrong",
                    NotificationType.Error));
            return;
        }

        // Everything that touches windows, view models, the dock manager or the shared save model
        // runs on the main thread.
        Executor.UseMainThread(() =>
        {
            try
            {
                // Ensure only one Main window is restored: close every other workspace
                // window and clear imported models; we add back only the current Main
                // window model so restore doesn't create a second Main.
                if (_applicationStateService.MainWindow?.DataContext is not MainViewModel mainVm)
                {
                    _notificationManager.ShowNotification(
                        "Import layout",
                        "Main window is not available.",
                        NotificationType.Information);
                    return;
                }

                foreach ((Window window, _) in _applicationStateService.GetWorkspaceWindows())
                    if (window is not MainWindow)
                        window.Close();

                Guid mainWindowGuid = mainVm.WindowSaveModel!.Guid;
                _applicationStateSaveModel.WorkspaceTabSaveModels.Clear();
                _applicationStateSaveModel.InternalTabSaveModels.Clear();
                _applicationStateSaveModel.OrderBookStateSaveModels.Clear();
                _applicationStateSaveModel.WindowSaveModels.Clear();
                // The current main window's save model is kept so that its Guid stays valid as the
                // parent of every imported workspace.
                _applicationStateSaveModel.WindowSaveModels.Add(mainVm.WindowSaveModel);

                // Maps each Guid read from the file to a new Guid; one map is shared by all clones
                // and by the layout XML rewrite, so every reference to the same old Guid ends up
                // with the same new value.
                var guidMap = new Dictionary<Guid, Guid>();
                Guid? MapGuid(Guid? guid) => guid == null ? null
                    : MapGuidWithHardValue(guid.Value);
                // With hardValue, the mapping for oldGuid is forced to that value, overwriting any
                // earlier entry. Otherwise it returns the existing mapping or creates and stores a
                // new Guid, so the first sighting of an id decides its new value.
                Guid MapGuidWithHardValue(Guid oldGuid, Guid? hardValue = null)
                {
                    if (hardValue != null)
                        guidMap[oldGuid] = hardValue.Value;
                    if (guidMap.TryGetValue(oldGuid, out Guid newGuid))
                        return newGuid;
                    newGuid = Guid.NewGuid();
                    guidMap[oldGuid] = newGuid;
                    return newGuid;
                }

                // Every workspace's ParentGuid is pinned to the main window Guid, so all imported
                // workspaces land in the main window whatever window they came from.
                List<WorkspaceTabSaveModel> workspaces = dto.WorkspaceTabSaveModels
                    .Select(x => WorkspaceTabSaveModel.Clone(x,
                        MapGuidWithHardValue(x.Guid),
                        MapGuidWithHardValue(x.ParentGuid, mainWindowGuid)))
                    .ToList();

                // Workspaces are mapped first, so an internal tab whose ParentGuid equals a
                // workspace's old Guid gets that workspace's new Guid. A null ContentRelatedGuid
                // stays null through MapGuid.
                List<InternalTabSaveModel> internalTabs = dto.InternalTabSaveModels
                    .Select(x => InternalTabSaveModel.Clone(x,
                        MapGuidWithHardValue(x.Guid),
                        MapGuidWithHardValue(x.ParentGuid),
                        MapGuid(x.ContentRelatedGuid)))
                    .ToList();

                // Mapped after the internal tabs: an order book whose old Guid equals some tab's
                // ContentRelatedGuid reuses the new Guid already generated for it, which keeps the
                // link intact.
                List<OrderBookStateSaveModel> orderBooks = dto.OrderBookStateSaveModels
                    .Select(x => OrderBookStateSaveModel.Clone(x,
                        MapGuidWithHardValue(x.Guid)))
                    .ToList();

                _applicationStateSaveModel.WorkspaceTabSaveModels = workspaces;
                _applicationStateSaveModel.InternalTabSaveModels = internalTabs;
                _applicationStateSaveModel.OrderBookStateSaveModels = orderBooks;

                foreach (WorkspaceLayoutEntry entry in entries)
                {
                    // A layout entry's Guid is normally a workspace Guid already in the map, so
                    // this returns the cloned workspace's new Guid; an unseen Guid gets a fresh
                    // one.
                    Guid newGuid = MapGuidWithHardValue(entry.Guid);
                    string layoutXml = LayoutXmlBuilder.ReplaceDocumentIdsInLayoutXml(
                        entry.LayoutXml,
                        guidMap);
                    _dockManagerService.SetLayoutXml(newGuid, layoutXml);
                }

                // Runs only after the save model and all layout XML have been replaced.
                mainVm.ReloadAllWorkspaceTabsFromState();
                _notificationManager.ShowNotification(
                    "Import layout",
                    "Layout imported successfully.",
                    NotificationType.Information);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Import layout apply failed");
                _notificationManager.ShowNotification(
                    "Import layout",
                    $"Apply failed: {ex.Message}",
                    NotificationType.Information);
            }
        });
    }

    /// <summary>
    /// Reads and parses the JSON layout file. Runs on a background thread.
    /// </summary>
    private static (LayoutFileDTO? dto, List<WorkspaceLayoutEntry>? entries, string? errorMessage) ReadAndParseLayoutFile(string filePath)
    {
        // A missing file yields an error message instead of an exception.
        if (!File.Exists(filePath))
            return (null, null, "File not found.");

        string json = File.ReadAllText(filePath);
        LayoutFileDTO? dto = JsonSerializer.Deserialize<LayoutFileDTO>(json, JsonOptions);
        // Rejects a JSON null document and a file without InternalTabSaveModels.
        if (dto?.InternalTabSaveModels == null)
            return (null, null, "Invalid layout file.");

        List<WorkspaceLayoutEntry> entries;
        // At least one layout entry is required; an empty or missing Layouts list is treated as
        // invalid.
        if (dto.Layouts is { Count: > 0 })
            entries = dto.Layouts;
        else
            return (null, null, "Invalid layout file.");

        return (dto, entries, null);
    }

    /// <summary>
    /// Exports current workspace layouts and related state models to a JSON file.
    /// </summary>
    public async Task ExportLayoutAsync(string filePath)
    {
        // Export requires the main window's view model to be present.
        if (_applicationStateService.MainWindow?.DataContext is not MainViewModel)
        {
            _notificationManager.ShowNotification(
                "Export layout",
                "Main window is not available.",
                NotificationType.Information);
            return;
        }

        // Item2 is each window's workspace manager; workspace tabs from all workspace windows are
        // gathered.
        List<WorkspaceTabViewModel> workspaces = _applicationStateService.GetWorkspaceWindows()
            .Select(w => w.Item2)
            .SelectMany(m => m.WorkspaceTabs.OfType<WorkspaceTabViewModel>())
            .ToList();

        if (workspaces.Count == 0)
        {
            _notificationManager.ShowNotification(
                "Export layout",
                "No workspaces to export.",
                NotificationType.Information);
            return;
        }

        // Saves current application state into the shared save model, which the snapshot below
        // copies.
        Executor.UseMainThread(() => { _applicationStateService.Save(); });

        await Task.Run(() =>
        {
            try
            {
                // Dispatcher.Invoke blocks this background thread until the lambda has run on the
                // UI thread, so the dock manager and the save model are read there.
                LayoutFileDTO? dto = System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    var layouts = new List<WorkspaceLayoutEntry>();
                    foreach (WorkspaceTabViewModel ws in workspaces)
                    {
                        Guid guid = ws.WorkspaceTabSaveModel.Guid;
                        // The layout is refreshed before its XML is read; workspaces that yield
                        // null or empty XML are left out.
                        _dockManagerService.UpdateLayout(guid);
                        string? xml = _dockManagerService.GetLayoutXml(guid);
                        if (string.IsNullOrEmpty(xml))
                            continue;
                        layouts.Add(new WorkspaceLayoutEntry { Guid = guid, LayoutXml = xml });
                    }

                    // Returning null signals that there is nothing to write.
                    if (layouts.Count == 0)
                        return null;

                    // ToList copies the collections, so serialization on the background thread
                    // iterates these lists rather than the live ones.
                    List<WorkspaceTabSaveModel> workspaceTabs = _applicationStateSaveModel.WorkspaceTabSaveModels.ToList();
                    List<OrderBookStateSaveModel> orderBooks = _applicationStateSaveModel.OrderBookStateSaveModels.ToList();
                    List<InternalTabSaveModel> internalTabs = _applicationStateSaveModel.InternalTabSaveModels.ToList();

                    return new LayoutFileDTO
                    {
                        Layouts = layouts,
                        WorkspaceTabSaveModels = workspaceTabs,
                        InternalTabSaveModels = internalTabs,
                        OrderBookStateSaveModels = orderBooks
                    };
                });

                if (dto == null)
                {
                    _notificationManager.ShowNotification(
                        "Export layout",
                        "No workspace layout data available.",
                        NotificationType.Information);
                    return;
                }

                // Serialization and the file write stay on the background thread.
                string json = JsonSerializer.Serialize(dto, JsonOptions);
                File.WriteAllText(filePath, json);

                Executor.UseMainThread(() =>
                    _notificationManager.ShowNotification(
                        "Export layout",
                        "Layout exported successfully.",
                        NotificationType.Success));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Export layout failed");
                Executor.UseMainThread(() =>
                    _notificationManager.ShowNotification(
                        "Export layout",
                        $"Export failed: {ex.Message}",
                        NotificationType.Error));
            }
        });
    }
}
