/*
 * Contract for watchlist presets with no Reset. Load takes all presets at once. Save takes the
 * exchanges that are currently unavailable as an input and may return null.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IWatchlistPresetsConfigurationSavable : IConfigurationSavableBase
{
    void Load(WatchlistPairsConfigurationDTO dto);
    WatchlistPairsConfigurationDTO? Save(IEnumerable<CommonExchangeType> unavailableExchanges);
}
