/*
 * Chart settings move through ChartConfigurationDTO: Save returns the DTO type that Load accepts,
 * and Reset is also provided.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save
{
    public interface IChartConfigurationSavable : IConfigurationSavableBase
    {
        void Load(ChartConfigurationDTO dto);
        ChartConfigurationDTO Save();
        void Reset();
    }
}
