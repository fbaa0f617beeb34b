/*
 * Watchlist settings contract that also inherits IForceConfigurationSavable. Load takes a
 * WatchlistConfigurationDTO, and Save is declared non-nullable.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IWatchlistConfigurationSavable : IConfigurationSavableBase, IForceConfigurationSavable
{
    void Load(WatchlistConfigurationDTO dto);

    WatchlistConfigurationDTO Save();
    void Reset();
}
