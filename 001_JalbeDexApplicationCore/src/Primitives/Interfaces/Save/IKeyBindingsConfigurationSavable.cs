/*
 * The key bindings area uses a single HotkeyConfigurationDTO and adds Reset, unlike the list-based
 * hotkey interface.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save
{
    public interface IKeyBindingsConfigurationSavable : IConfigurationSavableBase
    {
        void Load(HotkeyConfigurationDTO dto);
        HotkeyConfigurationDTO Save();
        void Reset();
    }
}
