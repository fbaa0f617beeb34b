/*
 * Font family settings move through FontFamilyConfigurationDTO, with Load, Save and Reset.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save
{
    public interface IFontFamilyConfigurationSavable : IConfigurationSavableBase
    {
        void Load(FontFamilyConfigurationDTO dto);
        FontFamilyConfigurationDTO Save();
        void Reset();
    }
}
