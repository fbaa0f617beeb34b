/*
 * Source of minute rows. One read covers a history range between from and to timestamps in
 * milliseconds, the others give current rows; each read takes a SimpleCancel, and PriceScale is
 * exposed alongside.
 */
using JalbeDex.ApplicationCore.Primitives.Records;
using System.Buffers;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Cluster;

public interface IMinuteAggregator
{
    IEnumerable<MinuteRow> ReadRangeHistoryInversed(long fromTsMs, long toTsMs, Helpers.SimpleCancel cancel);
    IEnumerable<MinuteRow> ReadCurrent(Helpers.SimpleCancel cancel);
    IEnumerable<MinuteRow> GetCurrentOnFly(Helpers.SimpleCancel cancel);
    int PriceScale { get; }
}
