/*
 * Screener settings contract that also inherits the force-configuration and exchange-info saving
 * contracts. Load takes a ScreenerConfigurationDTO, and Save is declared non-nullable.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IScreenerConfigurationSavable : IConfigurationSavableBase, IForceConfigurationSavable, IExchangeInfoSavable
{
    void Load(ScreenerConfigurationDTO dto);

    ScreenerConfigurationDTO Save();
    void Reset();
}
