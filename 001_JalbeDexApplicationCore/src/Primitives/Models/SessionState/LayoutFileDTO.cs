/*
 * Groups workspace layout entries with the tab and order book state lists for one layout file; all
 * lists start empty.
 */
using JalbeDex.ApplicationCore.Primitives.Models.OrderBook;

namespace JalbeDex.ApplicationCore.Primitives.Models.SessionState;

/// <summary>
/// LayoutXml defaults to an empty string, unlike LayoutData where it stays null until set.
/// </summary>
public class WorkspaceLayoutEntry
{
    public Guid Guid { get; set; } = Guid.Empty;
    public string LayoutXml { get; set; } = string.Empty;
}

public class LayoutFileDTO
{
    public List<WorkspaceLayoutEntry> Layouts { get; set; } = [];
    public List<WorkspaceTabSaveModel> WorkspaceTabSaveModels { get; set; } = [];
    public List<InternalTabSaveModel> InternalTabSaveModels { get; set; } = [];
    public List<OrderBookStateSaveModel> OrderBookStateSaveModels { get; set; } = [];
}
