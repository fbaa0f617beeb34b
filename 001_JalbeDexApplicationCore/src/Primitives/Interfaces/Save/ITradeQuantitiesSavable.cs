using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface ITradeQuantitiesSavable : IConfigurationSavableBase
{
    /// <summary>
    /// The lot and USD quantities load together as one tuple, so both must come from the same save.
    /// </summary>
    void Load((LotQuantitiesDTO, UsdQuantitiesDTO) dto);

    (LotQuantitiesDTO, UsdQuantitiesDTO) Save();
    void Reset();
}
