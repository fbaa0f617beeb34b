/*
 * A funding rate with its next funding time, plus optional mark and index prices.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.Funding;

public record FundingData(
    decimal Rate,
    DateTime NextFundingTimeUtc,
    decimal? MarkPrice = null,
    decimal? IndexPrice = null
);
