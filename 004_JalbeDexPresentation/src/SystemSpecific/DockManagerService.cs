/*
 * Keeps AvalonDock layouts for workspaces keyed by Guid: a table of live DockingManager instances,
 * and a LayoutStorage of layout XML strings that is written to and read from an XML file in the
 * user config folder. PreLoadLayouts fills storage from the file for the wanted workspaces;
 * RegisterDockManager then applies a stored layout to each manager as it appears. UpdateLayout and
 * SaveLayouts capture live arrangements back into storage, and SaveLayouts writes the whole
 * storage to disk. LayoutXmlBuilder builds column layouts from instrument sets and rewrites
 * ContentId values when a layout is cloned.
 */
using System.IO;
using System.Windows;
using System.Xml.Linq;
using System.Xml.Serialization;
using AvalonDock;
using AvalonDock.Layout.Serialization;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Models.SessionState;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.ViewModels.Main;

namespace JalbeDex.Presentation.SystemSpecific
{
    public class DockManagerService : IDockManagerService
    {
        private static DockManagerService? _instance;
        /// <summary>
        /// Builds one shared service on first read and returns that same object afterwards.
        /// </summary>
        public static DockManagerService Instance => _instance ??= new DockManagerService();

        /// <summary>
        /// One manager per workspace Guid; registering the same key again replaces the earlier
        /// manager.
        /// </summary>
        private Dictionary<Guid, DockingManager> dockManagers = new Dictionary<Guid, DockingManager>();
        /// <summary>
        /// Lookups use FirstOrDefault on Key, so only the first entry for a key is ever read or
        /// updated. PreLoadLayouts swaps this whole object out.
        /// </summary>
        private LayoutStorage _layoutStorage = new LayoutStorage();
        private const string FileName = "layouts_storage.xml";
        /// <summary>
        /// Holds layouts that were generated or cloned before their workspace had a manager. The
        /// same objects are also added to storage, and SaveLayouts writes their XML into storage
        /// again for keys with no registered manager, so they survive a storage swap by
        /// PreLoadLayouts.
        /// </summary>
        private readonly HashSet<LayoutData> _preloaded = new HashSet<LayoutData>();

        public void RegisterDockManager(Guid key, DockingManager manager)
        {
            dockManagers[key] = manager;
            // The stored layout is applied at once; with nothing stored for the key, the manager
            // keeps its current arrangement.
            LoadLayout(key, manager);
        }

        /// <summary>
        /// Only the live manager is dropped; its last captured XML stays in storage and is still
        /// saved.
        /// </summary>
        public void UnregisterDockManager(Guid key) => dockManagers.Remove(key);

        public bool TryGetDockManager(Guid workspaceGuid, out DockingManager? manager)
            => dockManagers.TryGetValue(workspaceGuid, out manager);

        public string? GetLayoutXml(Guid key)
            => _layoutStorage.Layouts.FirstOrDefault(l => l.Key == key)?.LayoutXml;

        /// <summary>
        /// Stores XML without applying it to any manager; if a manager is registered for the key,
        /// the next SaveLayouts overwrites this value with that manager's live layout.
        /// </summary>
        public void SetLayoutXml(Guid key, string layoutXml)
        {
            var layout = _layoutStorage.Layouts.FirstOrDefault(l => l.Key == key);
            if (layout != null)
                layout.LayoutXml = layoutXml;
            else
                _layoutStorage.Layouts.Add(new LayoutData { Key = key, LayoutXml = layoutXml });
        }

        /// <summary>
        /// A null path means there is nowhere to read or write, and both file methods then return
        /// without doing anything.
        /// </summary>
        private static string? GetSavePath() => UserConfigPathProvider.GetSavePath();

        /// <summary>
        /// Обновляет макет после изменений, верстку забирает из DockingManager.
        /// </summary>
        public void UpdateLayout(Guid key, DockingManager manager) => UpdateLayoutCore(key, manager);

        /// <summary>
        /// Обновляет макет после изменений, верстку забирает из DockingManager по ключу.
        /// </summary>
        public void UpdateLayout(Guid key)
        {
            // An unregistered key is a silent no-op.
            if (TryGetDockManager(key, out var manager) && manager != null)
            {
                UpdateLayoutCore(key, manager);
            }
        }

        private void UpdateLayoutCore(Guid key, DockingManager manager)
        {
            // Serializes the manager's current arrangement to a string and inserts or replaces the
            // entry for the key.
            var serializer = new XmlLayoutSerializer(manager);

            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer);

                var existingLayout = _layoutStorage.Layouts.FirstOrDefault(l => l.Key == key);
                if (existingLayout != null)
                    existingLayout.LayoutXml = writer.ToString();
                else
                    _layoutStorage.Layouts.Add(new LayoutData { Key = key, LayoutXml = writer.ToString() });
            }
        }

        public void SaveLayouts()
        {
            // Order matters: live managers are captured first, preloaded layouts are then restored
            // for workspaces without a manager, and only then is the file written.
            var savePath = GetSavePath();
            if (savePath == null)
            {
                return;
            }

            var filePath = Path.Combine(savePath, FileName);

            // The folder is created only when the file is missing; Directory.CreateDirectory also
            // creates any missing parent folders.
            if (!File.Exists(filePath))
            {
                var directoryPath = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(directoryPath) && directoryPath != null)
                    Directory.CreateDirectory(directoryPath);
            }

            foreach (var pair in dockManagers)
            {
                var serializer = new XmlLayoutSerializer(pair.Value);

                using (var writer = new StringWriter())
                {
                    serializer.Serialize(writer);

                    var existingLayout = _layoutStorage.Layouts.FirstOrDefault(l => l.Key == pair.Key);
                    if (existingLayout != null)
                        existingLayout.LayoutXml = writer.ToString();
                    else
                        _layoutStorage.Layouts.Add(new LayoutData { Key = pair.Key, LayoutXml = writer.ToString() });
                }
            }

            // A preloaded layout is only written back when no manager is registered for its key,
            // so a live arrangement captured above is never overwritten by it.
            foreach (var layoutData in _preloaded)
            {
                if (!dockManagers.ContainsKey(layoutData.Key))
                {
                    var existingLayout = _layoutStorage.Layouts.FirstOrDefault(l => l.Key == layoutData.Key);
                    if (existingLayout != null)
                        existingLayout.LayoutXml = layoutData.LayoutXml;
                    else
                        _layoutStorage.Layouts.Add(new LayoutData { Key = layoutData.Key, LayoutXml = layoutData.LayoutXml });
                }
            }

            // StreamWriter replaces the file, and every entry in storage is written, including
            // entries loaded from disk whose workspace has not yet registered a manager.
            using (var writer = new StreamWriter(filePath))
            {
                var serializer = new XmlSerializer(typeof(LayoutStorage));
                serializer.Serialize(writer, _layoutStorage);
            }
        }

        /// <summary>
        /// Replaces storage with the file's contents filtered to the given Guids; other entries are
        /// dropped and will not be written by the next save. Example: the file holds A, B and C and
        /// guids is [A, C], so storage becomes A and C. A missing file or a null path leaves the
        /// current storage unchanged.
        /// </summary>
        public void PreLoadLayouts(List<Guid> guids)
        {
            var savePath = GetSavePath();
            if (savePath == null)
            {
                return;
            }

            var filePath = Path.Combine(savePath, FileName);
            if (!File.Exists(filePath))
                return;

            using (var reader = new StreamReader(filePath))
            {
                var serializer = new XmlSerializer(typeof(LayoutStorage));
                // XmlSerializer throws InvalidOperationException on unreadable content; a result
                // that is not a LayoutStorage leaves storage as it was.
                if (serializer.Deserialize(reader) is not LayoutStorage layoutStorage)
                    return;

                layoutStorage.Layouts = layoutStorage.Layouts
                    .Where(l => guids.Contains(l.Key))
                    .ToList();

                _layoutStorage = layoutStorage;
            }
        }

        private void LoadLayout(Guid key, DockingManager dockingManager)
        {
            var layoutData = _layoutStorage.Layouts.FirstOrDefault(l => l.Key == key);
            if (layoutData == null)
                return;

            var serializer = new XmlLayoutSerializer(dockingManager);
            using (var reader = new StringReader(layoutData.LayoutXml))
            {
                // AvalonDock raises this for each content item it restores; the item is matched by
                // ContentId to a view model of the manager's WorkspaceTabViewModel.
                serializer.LayoutSerializationCallback += (s, e) =>
                {
                    var workspaceTabViewModel = dockingManager.DataContext as WorkspaceTabViewModel;
                    // Documents are searched before tools, so a ContentId present in both resolves
                    // to the document. If DataContext is not a WorkspaceTabViewModel, nothing
                    // matches.
                    var tab = workspaceTabViewModel?.InternalDocuments.FirstOrDefault(tab => tab.ContentId == e.Model.ContentId)
                              ?? workspaceTabViewModel?.InternalTools.FirstOrDefault(tab => tab.ContentId == e.Model.ContentId);
                    if (tab != null)
                    {
                        e.Content = tab;
                        e.Cancel = false;
                    }
                    else
                    {
                        // Unmatched items are cancelled and left out of the restored layout
                        // instead of appearing as empty panes.
                        e.Cancel = true;
                    }
                };

                serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Записывает в хранилище раскладку 1–3 колонок из наборов графиков и инструментов и сразу её восстанавливает.
        /// </summary>
        public void PreloadSetsLayout(Guid guid, List<InstrumentsLayoutSet> sets, bool includeChart)
        {
            // An existing layout for the workspace always wins; generated layouts never overwrite
            // one.
            if (_layoutStorage.Layouts.FirstOrDefault(l => l.Key == guid) != null)
                return;

            // No sets means nothing is stored and the workspace keeps its default layout.
            if (sets.Count == 0) return;

            var layoutXml = LayoutXmlBuilder.BuildColumnsLayoutXml(sets, includeChart);
            var layoutData = new LayoutData { Key = guid, LayoutXml = layoutXml };
            _layoutStorage.Layouts.Add(layoutData);
            _preloaded.Add(layoutData);
            // Applies the layout only if the manager is already registered; otherwise
            // RegisterDockManager will find it in storage later.
            Executor.UseMainThread(() =>
            {
                if (dockManagers.TryGetValue(guid, out var manager))
                    LoadLayout(guid, manager);
            });
        }

        public void CloneLayout(Guid copyKey, Guid newKey, Dictionary<Guid, Guid> idMap)
        {
            // A registered manager's live arrangement is stored first; UseMainThread runs it before
            // returning, so the read below sees it. A workspace whose tab was not shown yet has no
            // manager, and its stored XML is copied as it is.
            if (dockManagers.TryGetValue(copyKey, out var dockingManager))
                Executor.UseMainThread(() =>
                {
                    UpdateLayout(copyKey, dockingManager);
                });

            // With no manager and nothing stored for the source, no clone is made.
            var layoutData = _layoutStorage.Layouts.FirstOrDefault(l => l.Key == copyKey);
            if (layoutData == null)
                return;

            // ContentIds absent from idMap are copied unchanged.
            var newLayoutXml = LayoutXmlBuilder.ReplaceDocumentIdsInLayoutXml(layoutData.LayoutXml, idMap);
            var newLayoutData = new LayoutData { Key = newKey, LayoutXml = newLayoutXml };
            _layoutStorage.Layouts.Add(newLayoutData);
            // Tracked as preloaded so the clone is saved even if the new workspace never registers
            // a manager before SaveLayouts.
            _preloaded.Add(newLayoutData);
        }
    }

    /// <summary>
    /// Writes AvalonDock layout XML as text and edits ContentId values in existing layout XML.
    /// </summary>
    public static class LayoutXmlBuilder
    {
        /// <summary>
        /// A pane holding one document at the default 1* share of its group.
        /// </summary>
        private static void BuildDocumentXml(System.Text.StringBuilder sb, Guid guid)
        {
            sb.AppendLine("<LayoutDocumentPane DockWidth=\"1*\">");
            sb.AppendLine($"<LayoutDocument ContentId=\"{guid}\" />");
            sb.AppendLine("</LayoutDocumentPane>");
        }

        /// <summary>
        /// In a vertical group, a sibling with no DockHeight keeps AvalonDock's default of 1*, so
        /// this pane gets 0.5 of 1.5 parts, a third of the height.
        /// </summary>
        private static void BuildHalfDocumentXml(System.Text.StringBuilder sb, Guid guid)
        {
            sb.AppendLine("<LayoutDocumentPane DockHeight=\"0.5*\">");
            sb.AppendLine($"<LayoutDocument ContentId=\"{guid}\" />");
            sb.AppendLine("</LayoutDocumentPane>");
        }

        private static void BuildVerticalGroupXml(
            System.Text.StringBuilder sb,
            Action innerAction,
            bool topLevelColumn = false,
            int dockWidthStars = 0)
        {
            // An explicit star count wins, else 1 for a top-level column, else 0, meaning no
            // DockWidth attribute. Example: dockWidthStars 2 gives DockWidth="2*"; both defaults
            // give no attribute.
            var dockWidthValue = dockWidthStars > 0 ? dockWidthStars : topLevelColumn ? 1 : 0;
            var attr = dockWidthValue > 0 ? $" DockWidth=\"{dockWidthValue}*\"" : "";
            sb.AppendLine(dockWidthValue > 0 ? "<LayoutDocumentPaneGroup Orientation=\"Vertical\"" + attr + ">" : "<LayoutDocumentPaneGroup Orientation=\"Vertical\">");
            innerAction();
            sb.AppendLine("</LayoutDocumentPaneGroup>");
        }

        private static void BuildHorizontalGroupXml(
            System.Text.StringBuilder sb,
            Action innerAction,
            bool topLevelColumn = false,
            int dockWidthStars = 0)
        {
            // Same width rule as the vertical group.
            var dockWidthValue = dockWidthStars > 0 ? dockWidthStars : topLevelColumn ? 1 : 0;
            var attr = dockWidthValue > 0 ? $" DockWidth=\"{dockWidthValue}*\"" : "";
            sb.AppendLine(dockWidthValue > 0 ? "<LayoutDocumentPaneGroup Orientation=\"Horizontal\"" + attr + ">" : "<LayoutDocumentPaneGroup Orientation=\"Horizontal\">");
            innerAction();
            sb.AppendLine("</LayoutDocumentPaneGroup>");
        }

        public static string BuildColumnsLayoutXml(IEnumerable<InstrumentsLayoutSet> sets, bool includeChart)
        {
            var sb = new System.Text.StringBuilder();

            // The declaration says utf-16, the same encoding a StringWriter reports, so generated
            // text matches what UpdateLayoutCore stores.
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-16\"?>");
            sb.AppendLine("<LayoutRoot>");
            sb.AppendLine("<RootPanel Orientation=\"Horizontal\">");

            // Without a chart every Guid of every set becomes its own 1* column and set structure
            // is ignored. Example: sets of 2 and 3 Guids give five equal columns.
            if (!includeChart)
            {
                sb.AppendLine("<LayoutDocumentPaneGroup Orientation=\"Horizontal\">");
                foreach (var set in sets)
                {
                    foreach (var guid in set.ContentGuids)
                    {
                        BuildDocumentXml(sb, guid);
                    }
                }

                sb.AppendLine("</LayoutDocumentPaneGroup>");
            }
            else
            {
                sb.AppendLine("<LayoutDocumentPaneGroup Orientation=\"Horizontal\">");
                foreach (var set in sets)
                {
                    // A set whose LayoutType and count match none of the branches below, such as
                    // Column with 3 Guids or an empty set, adds nothing.
                    if (set.ContentGuids.Count == 1)
                    {
                        BuildDocumentXml(sb, set.ContentGuids[0]);
                    }
                    else if (set.LayoutType == ControlsLayoutType.Column && set.ContentGuids.Count == 2)
                    {
                        var setCopy = set;
                        // Two stacked panes in one column of width 1*.
                        BuildVerticalGroupXml(sb, () =>
                        {
                            // With ChartPosition.Top the first Guid gets the one-third pane at the
                            // top; otherwise the second Guid gets it at the bottom.
                            if (setCopy.ChartPosition == ChartPosition.Top)
                            {
                                BuildHalfDocumentXml(sb, setCopy.ContentGuids[0]);
                                BuildDocumentXml(sb, setCopy.ContentGuids[1]);
                            }
                            else
                            {
                                BuildDocumentXml(sb, setCopy.ContentGuids[0]);
                                BuildHalfDocumentXml(sb, setCopy.ContentGuids[1]);
                            }
                        }, topLevelColumn: false, dockWidthStars: 1);
                    }
                    else if (set.LayoutType == ControlsLayoutType.Row && set.ContentGuids.Count == 2)
                    {
                        // Two side-by-side panes in a group of width 2*; next to a single 1*
                        // column this takes two thirds of the width.
                        BuildHorizontalGroupXml(sb, () =>
                        {
                            BuildDocumentXml(sb, set.ContentGuids[0]);
                            BuildDocumentXml(sb, set.ContentGuids[1]);
                        }, topLevelColumn: false, dockWidthStars: 2);
                    }
                    else if (set.LayoutType == ControlsLayoutType.Row && set.ContentGuids.Count == 3)
                    {
                        var setCopy = set;
                        // A column of width 2*: one third-height pane plus a row of the other two
                        // Guids, the pane above the row for Top and below it otherwise.
                        BuildVerticalGroupXml(sb, () =>
                        {
                            if (setCopy.ChartPosition == ChartPosition.Top)
                            {
                                BuildHalfDocumentXml(sb, setCopy.ContentGuids[0]);
                                BuildHorizontalGroupXml(sb, () =>
                                {
                                    BuildDocumentXml(sb, setCopy.ContentGuids[1]);
                                    BuildDocumentXml(sb, setCopy.ContentGuids[2]);
                                }, topLevelColumn: false);
                            }
                            else
                            {
                                BuildHorizontalGroupXml(sb, () =>
                                {
                                    BuildDocumentXml(sb, setCopy.ContentGuids[0]);
                                    BuildDocumentXml(sb, setCopy.ContentGuids[1]);
                                }, topLevelColumn: false);
                                BuildHalfDocumentXml(sb, setCopy.ContentGuids[2]);
                            }
                        }, topLevelColumn: false, dockWidthStars: 2);
                    }
                }
                sb.AppendLine("</LayoutDocumentPaneGroup>");
            }

            // The side, floating and hidden sections are written empty, so nothing is anchored,
            // floating or hidden.
            sb.AppendLine("</RootPanel>");
            sb.AppendLine("<TopSide />");
            sb.AppendLine("<RightSide />");
            sb.AppendLine("<LeftSide />");
            sb.AppendLine("<BottomSide />");
            sb.AppendLine("<FloatingWindows />");
            sb.AppendLine("<Hidden />");
            sb.AppendLine("</LayoutRoot>");

            return sb.ToString();
        }

        public static string ReplaceDocumentIdsInLayoutXml(string layoutXml, Dictionary<Guid, Guid> idMap)
        {
            // XDocument.Parse throws XmlException on malformed XML.
            var xDoc = XDocument.Parse(layoutXml);

            foreach (var docElem in xDoc.Descendants().Where(x => x.Attribute("ContentId") != null))
            {
                var attr = docElem.Attribute("ContentId");
                // Only values that parse as a Guid and appear as a key in idMap are rewritten;
                // other ContentIds stay as they are.
                if (attr != null && Guid.TryParse(attr.Value, out var oldId) && idMap.TryGetValue(oldId, out var newId))
                {
                    attr.Value = newId.ToString();
                }
            }

            // XDocument.ToString leaves out the XML declaration, so the returned text has no
            // encoding line.
            return xDoc.ToString();
        }
    }
}
