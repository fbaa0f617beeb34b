/*
 * Contract for a settings area loaded from an McpLocalConfigurationDTO. Save may return null, and
 * Reset is also required.
 */
namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IMcpLocalConfigurationSavable : IConfigurationSavableBase
{
    void Load(DataTransferObjects.McpLocalConfigurationDTO dto);
    DataTransferObjects.McpLocalConfigurationDTO? Save();
    void Reset();
}
