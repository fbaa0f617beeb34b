/*
 * Sound settings contract with Load and a nullable Save but no Reset. ISoundManager declares its
 * own Reset.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface ISoundConfigurationSavable : IConfigurationSavableBase
{
    void Load(SoundsConfigurationDTO dto);
    SoundsConfigurationDTO? Save();
}
