/*
 * Stores a workspace tab's title, its own Guid, its parent's Guid and an aggregated-set flag for
 * session saving. Clone copies the title and the flag under new identifiers supplied by the
 * caller.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.SessionState;

/// <summary>
/// Workspace tab's save model.
/// </summary>
public class WorkspaceTabSaveModel
{
    private string title;
    private Guid guid;
    private Guid parentGuid;
    private bool isAggregatedSet;

    public string Title
    {
        get => title;
        set => title = value;
    }

    public Guid Guid
    {
        get => guid;
        set => guid = value;
    }

    public Guid ParentGuid
    {
        get => parentGuid;
        set => parentGuid = value;
    }

    public bool IsAggregatedSet
    {
        get => isAggregatedSet;
        set => isAggregatedSet = value;
    }

    public WorkspaceTabSaveModel(Guid parentGuid, Guid guid)
    {
        ParentGuid = parentGuid;
        Guid = guid;
        Title = string.Empty;
    }

    /// <summary>
    /// Both Guids stay at Guid.Empty here until they are assigned.
    /// </summary>
    public WorkspaceTabSaveModel()
    {
        Title = string.Empty;
    }

    /// <summary>
    /// Only Title and IsAggregatedSet come from the source. The caller supplies both identifiers,
    /// so a cloned tab can be attached to a different parent.
    /// </summary>
    public static WorkspaceTabSaveModel Clone(WorkspaceTabSaveModel source, Guid guid, Guid parentGuid)
    {
        return new WorkspaceTabSaveModel()
        {
            Guid = guid,
            ParentGuid = parentGuid,
            Title = source.Title,
            IsAggregatedSet = source.IsAggregatedSet
        };
    }
}
