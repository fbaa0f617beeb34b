/*
 * Contract for the whole set of order book presets, round-tripped through
 * OrderBookPairsConfigurationDTO. Save may return null, and Reset is required.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IOrderBookPresetsConfigurationSavable : IConfigurationSavableBase
{
    void Load(OrderBookPairsConfigurationDTO dto);
    OrderBookPairsConfigurationDTO? Save();
    void Reset();
}
