/*
 * Loads, saves and resets appearance settings through an AppearanceConfigurationDTO; unlike its
 * siblings, it does not extend IConfigurationSavableBase.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IAppearanceConfigurationSavable
{
    void Load(AppearanceConfigurationDTO dto);
    AppearanceConfigurationDTO Save();
    void Reset();
}
