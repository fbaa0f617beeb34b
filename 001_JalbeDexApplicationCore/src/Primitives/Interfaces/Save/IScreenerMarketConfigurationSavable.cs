/*
 * Per-market screener settings round-tripped through MarketConfigDTO. Unlike the other savable
 * contracts here, it does not extend IConfigurationSavableBase.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IScreenerMarketConfigurationSavable
{
    void Load(MarketConfigDTO dto);
   MarketConfigDTO Save();

    void Reset();
}
