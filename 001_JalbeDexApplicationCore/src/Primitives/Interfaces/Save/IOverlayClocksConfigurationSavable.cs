/*
 * Overlay clock settings contract. Load takes an OverlayClocksConfigurationDTO, Save may return
 * null, and Reset is required.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IOverlayClocksConfigurationSavable : IConfigurationSavableBase
{
    void Load(OverlayClocksConfigurationDTO dto);

    OverlayClocksConfigurationDTO? Save();
    void Reset();
}
