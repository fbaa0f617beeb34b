/*
 * Source of screener updates split into two lists. GetSnapshot returns both lists, OnNewSnapshot
 * announces a fresh snapshot, and OnUpdate hands async handlers each batch. In OnUpdate's tuple
 * the first list is named forceList and the second normalList; GetSnapshot's tuple is unnamed but
 * has the same shape.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Screener
{
    public interface IScreenerBook
    {
        (List<ScreenerUpdate>, List<ScreenerUpdate>) GetSnapshot();

        event Action? OnNewSnapshot;
        event Func<(List<ScreenerUpdate> forceList, List<ScreenerUpdate> normalList), Task>? OnUpdate;
    }
}
