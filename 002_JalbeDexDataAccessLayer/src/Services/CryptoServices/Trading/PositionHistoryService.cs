/*
 * Stores executed positions in a thread-safe in-memory bag, raises events when one is recorded or
 * a pair is cleared, and filters them to the current UTC week.
 */
using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;

public class PositionHistoryService
{
    private readonly ConcurrentBag<Position> _executedPositions = new();

    public event Action<Position> ClosedPositionAdded;
    public event Action<CurrencyPair> PositionsCleared;

    public void RecordExecutedPosition(Position position)
    {
        _executedPositions.Add(position);
        ClosedPositionAdded?.Invoke(position);
    }

    public void ClearClosedPositionsForPair(CurrencyPair pair)
    {
        // A ConcurrentBag cannot remove specific items, so the positions to keep are copied out
        // before the bag is drained and refilled.
        var filteredPositions = _executedPositions.Where(p => p.CurrencyPair != pair).ToList();

        while (_executedPositions.TryTake(out _))
        {
        }

        foreach (var position in filteredPositions)
        {
            _executedPositions.Add(position);
        }

        PositionsCleared?.Invoke(pair);
    }

    /// <summary>
    /// Returns Monday 00:00 UTC; on Sunday DayOfWeek 0 gives -1, wrapped to 6, stepping back six
    /// days.
    /// </summary>
    private DateTime GetStartOfCurrentWeek()
    {
        var now = DateTime.UtcNow.Date;
        var dayOfWeek = (int)now.DayOfWeek - 1;

        if (dayOfWeek < 0)
            dayOfWeek += 7;

        return now.AddDays(-dayOfWeek);
    }

    public List<Position> GetExecutedPositionsForCurrentWeek(CurrencyPair pair)
    {
        var startOfWeek = GetStartOfCurrentWeek();

        // ClosingTime is compared as an OLE Automation date number, hence ToOADate.
        return _executedPositions.Where(p =>
            p.ClosingTime >= startOfWeek.ToOADate() &&
            p.CurrencyPair == pair).ToList();
    }
}
