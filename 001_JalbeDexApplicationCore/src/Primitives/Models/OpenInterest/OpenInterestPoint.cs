/*
 * Immutable open-interest sample; the optional value and circulating supply default to null.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.OpenInterest;

public sealed record OpenInterestPoint(
    DateTime BucketTimestampUtc,
    DateTime TimestampUtc,
    decimal OpenInterest,
    decimal? OpenInterestValue = null,
    decimal? CirculatingSupply = null);
