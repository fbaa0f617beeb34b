/*
 * Small static helpers: the dictionary key for a pair, UTC tagging of exchange timestamps, and a
 * fallback next funding time.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;

using System;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;

public sealed partial class FundingService
{
    private static CurrencyPairKey KeyOf(CurrencyPair currencyPair) => currencyPair.ToCurrencyPairKey;

    /// <summary>Lifts any offset-kind to UTC so callers can compare `DateTime` values safely across exchange payloads.</summary>
    private static DateTime NormalizeUtc(DateTime time) => time.Kind == DateTimeKind.Utc
        ? time
        : DateTime.SpecifyKind(time, DateTimeKind.Utc);

    /// <summary>
    /// Returns the first of 00, 08 or 16 UTC strictly after now: 09:30 gives 16:00 today, exactly
    /// 08:00 also gives 16:00, and 17:00 gives 00:00 tomorrow.
    /// </summary>
    private static DateTime UtcNextFundingScheduleRoll()
    {
        var now = DateTime.UtcNow;
        var day = now.Date;
        foreach (var h in StandardFundingUtcHours)
        {
            var c = day.AddHours(h);
            if (c > now)
                return c;
        }

        return day.AddDays(1).AddHours(StandardFundingUtcHours[0]);
    }
}
