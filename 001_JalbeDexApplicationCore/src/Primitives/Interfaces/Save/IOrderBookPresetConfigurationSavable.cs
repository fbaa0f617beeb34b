/*
 * Contract for a single order book preset carried as an OrderBookPairDTO. Unlike most sibling
 * contracts, Save is declared non-nullable here.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IOrderBookPresetConfigurationSavable : IConfigurationSavableBase
{
    void Load(OrderBookPairDTO dto);
    OrderBookPairDTO Save();
    void Reset();
}
