/*
 * Workspace settings contract. Load takes a WorkspaceConfigurationDTO, Save is declared
 * non-nullable, and Reset is required.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IWorkspaceConfigurationSavable : IConfigurationSavableBase
{
    void Load(WorkspaceConfigurationDTO dto);

    WorkspaceConfigurationDTO Save();
    void Reset();
}
