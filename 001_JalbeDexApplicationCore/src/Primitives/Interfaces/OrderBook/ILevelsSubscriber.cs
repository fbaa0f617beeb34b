/*
 * Same shape as IAutoLevelsSubscriber, but for regular levels: the full list plus new, removed and
 * moved lists.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.OrderBook
{
    public interface ILevelsSubscriber
    {
        void RefreshLevels(List<GenericLevel> levels, List<GenericLevel> newLevels, List<GenericLevel> removedLevels, List<GenericLevel> movedLevels);
    }
}
