using JalbeDex.ApplicationCore.Primitives.Records;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OpenInterest;

/// <summary>
/// Keys one interval's open-interest state of a pair in <see cref="OpenInterestService"/>.
/// </summary>
internal readonly record struct IntervalStateKey(CurrencyPairKey Key, string Interval);
