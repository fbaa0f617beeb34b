/*
 * Order book settings contract. Load takes an OrderBookConfigurationDTO, Save may return null, and
 * Reset is required.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IOrderBookConfigurationSavable : IConfigurationSavableBase
{
    void Load(OrderBookConfigurationDTO dto);

    OrderBookConfigurationDTO? Save();
    void Reset();
}
