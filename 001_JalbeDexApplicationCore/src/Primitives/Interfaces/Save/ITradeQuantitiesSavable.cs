/*
 * Trade quantity settings pass as a tuple of lot and fiat DTOs. Either element may be null, both
 * in what Load accepts and in what Save returns.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface ITradeQuantitiesSavable : IConfigurationSavableBase
{
    void Load((LotQuantitiesDTO? lot, UsdQuantitiesDTO? fiat) dto);

    (LotQuantitiesDTO? lot, UsdQuantitiesDTO? fiat) Save();
    void Reset();
}
