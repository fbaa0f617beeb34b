/*
 * Generic trading panel settings move through ChartTradingPanelGenericConfigurationDTO, with Load,
 * Save and Reset.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IChartTradingPanelGenericConfigurationSavable : IConfigurationSavableBase
{
    void Load(ChartTradingPanelGenericConfigurationDTO dto);
    ChartTradingPanelGenericConfigurationDTO Save();
    void Reset();
}
