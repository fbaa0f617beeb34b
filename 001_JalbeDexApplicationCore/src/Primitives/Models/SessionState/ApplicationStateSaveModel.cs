/*
 * Holds the saved session as window, workspace tab, internal tab and order book state lists; Load
 * takes over another model's lists and Reset swaps in empty ones.
 */
using JalbeDex.ApplicationCore.Primitives.Models.OrderBook;

namespace JalbeDex.ApplicationCore.Primitives.Models.SessionState;

public class ApplicationStateSaveModel
{
    public List<WindowSaveModel> WindowSaveModels { get; set; } = [];
    public List<WorkspaceTabSaveModel> WorkspaceTabSaveModels { get; set; } = [];
    public List<InternalTabSaveModel> InternalTabSaveModels { get; set; } = [];
    public List<OrderBookStateSaveModel> OrderBookStateSaveModels { get; set; } = [];

    /// <summary>
    /// Assigns the source's list references, so both models share the same lists afterwards.
    /// </summary>
    public void Load(ApplicationStateSaveModel applicationStateSaveModel)
    {
        WindowSaveModels = applicationStateSaveModel.WindowSaveModels;
        InternalTabSaveModels = applicationStateSaveModel.InternalTabSaveModels;
        WorkspaceTabSaveModels = applicationStateSaveModel.WorkspaceTabSaveModels;
        OrderBookStateSaveModels = applicationStateSaveModel.OrderBookStateSaveModels;
    }

    /// <summary>
    /// New lists are assigned rather than cleared, so lists shared earlier through Load stay
    /// untouched.
    /// </summary>
    public void Reset()
    {
        WindowSaveModels = [];
        InternalTabSaveModels = [];
        WorkspaceTabSaveModels = [];
        OrderBookStateSaveModels = [];
    }
}
