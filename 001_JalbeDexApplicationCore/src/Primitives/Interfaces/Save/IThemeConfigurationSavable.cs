/*
 * Theme settings contract. Load takes a ThemeConfigurationDTO, Save is declared non-nullable, and
 * Reset is required.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IThemeConfigurationSavable : IConfigurationSavableBase
{
    void Load(ThemeConfigurationDTO dto);

    ThemeConfigurationDTO Save();
    void Reset();
}
