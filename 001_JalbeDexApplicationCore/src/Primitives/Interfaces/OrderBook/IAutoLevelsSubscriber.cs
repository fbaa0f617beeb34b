/*
 * Receives automatic level updates: the full level list, plus separate lists of new, removed and
 * moved levels.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.OrderBook
{
    public interface IAutoLevelsSubscriber
    {
        void RefreshAutoLevels(List<GenericLevel> levels, List<GenericLevel> newLevels, List<GenericLevel> removedLevels, List<GenericLevel> movedLevels);
    }
}
