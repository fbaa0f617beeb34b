/*
 * Trading panel theme settings move through ChartTradingPanelThemeConfigurationDTO, with Load,
 * Save and Reset.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IChartTradingPanelThemeConfigurationSavable : IConfigurationSavableBase
{
    void Load(ChartTradingPanelThemeConfigurationDTO dto);
    ChartTradingPanelThemeConfigurationDTO Save();
    void Reset();
}
