/*
 * Heatmap pair filter settings move through ChartHeatmapPairFiltersConfigurationDTO, with Load,
 * Save, Reset and the base change event.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save
{
    public interface IChartHeatmapPairFiltersConfigurationSavable : IConfigurationSavableBase
    {
        void Load(ChartHeatmapPairFiltersConfigurationDTO dto);
        ChartHeatmapPairFiltersConfigurationDTO Save();
        void Reset();
    }
}
