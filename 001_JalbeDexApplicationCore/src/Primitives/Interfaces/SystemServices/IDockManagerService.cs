/*
 * Manages dock layouts keyed by Guid. It preloads a layout from instrument sets, clones one layout
 * to a new key using an id map, and reads, sets or updates layout XML; reading may return null.
 */
using JalbeDex.ApplicationCore.Primitives.Records;
using System;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;

public interface IDockManagerService
{
    void PreloadSetsLayout(Guid guid, List<InstrumentsLayoutSet> sets, bool includeChart);
    void CloneLayout(Guid copyKey, Guid newKey, Dictionary<Guid, Guid> idMap);
    string? GetLayoutXml(Guid key);
    void UpdateLayout(Guid key);
    void SetLayoutXml(Guid key, string layoutXml);
}
