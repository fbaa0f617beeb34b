namespace JalbeDex.Presentation.ViewModels.Base;

/// <summary>
/// A workspace tab shown in a window's tab strip.
/// </summary>
public interface ITabViewModel : IDisposable
{
    Guid Guid { get; }

    WorkspaceManagerViewModel Parent { get; set; }
}
