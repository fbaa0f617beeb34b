/*
 * Loads, saves and resets Cerberus settings through a CerberusGenericConfigurationDTO, with change
 * events from IConfigurationSavableBase.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface ICerberusConfigurationSavable : IConfigurationSavableBase
{
    void Load(CerberusGenericConfigurationDTO dto);
    CerberusGenericConfigurationDTO Save();
    void Reset();
}
