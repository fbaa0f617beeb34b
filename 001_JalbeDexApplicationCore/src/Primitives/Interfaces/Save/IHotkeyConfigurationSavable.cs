/*
 * The hotkeys area loads from and saves to a plain list of HotkeyDTO, and has no Reset.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IHotkeyConfigurationSavable : IConfigurationSavableBase
{
    void Load(List<HotkeyDTO> dtoList);
    List<HotkeyDTO> Save();
}
