/*
 * Drawings area: Save receives the unavailable exchanges while building a DrawingsDTO, and Load
 * takes that DTO back; there is no Reset.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save
{
    public interface IDrawingDataSavable : IConfigurationSavableBase
    {
        void Load(DrawingsDTO dto);
        DrawingsDTO Save(IEnumerable<CommonExchangeType> unavailableExchanges);
    }
}
