/*
 * Time settings contract. Load takes a TimeConfigurationDTO, Save is declared non-nullable, and
 * Reset is required.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface ITimeConfigurationSavable : IConfigurationSavableBase
{
    void Load(TimeConfigurationDTO dto);

    TimeConfigurationDTO Save();
    void Reset();
}
