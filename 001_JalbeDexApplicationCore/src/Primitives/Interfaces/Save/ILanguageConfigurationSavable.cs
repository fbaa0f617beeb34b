/*
 * Language settings move through LanguageConfigurationDTO, with Load, Save and Reset.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save
{
    public interface ILanguageConfigurationSavable : IConfigurationSavableBase
    {
        void Load(LanguageConfigurationDTO dto);
        LanguageConfigurationDTO Save();
        void Reset();
    }
}
