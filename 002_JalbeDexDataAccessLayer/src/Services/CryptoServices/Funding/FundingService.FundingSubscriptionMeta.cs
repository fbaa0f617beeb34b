/*
 * Holds helpers and constants shared by the funding subscription paths: choosing an exchange
 * environment for REST calls, a five-minute refresh loop tied to a pair's reference count, the
 * 25-second polling interval and the fallback funding hours.
 */
#pragma warning disable CS1591
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;

using System;
using System.Linq;
using System.Threading.Tasks;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;

public sealed partial class FundingService
{
    /// <summary>
    /// 지원 환경 중 특수 환경이 아닌 첫 환경을 반환합니다.
    /// </summary>
    private static ExchangeEnvironment? GetPreferredEnvironment(CommonExchangeType exchangeType)
    {
        // Returns null when the exchange has no entry in SupportedEnvironments;
        // HandleMexcFundingSubscriptionAsync then skips its snapshot.
        if (!ExchangeEnvironment.SupportedEnvironments.TryGetValue(exchangeType, out var environments))
            return null;

        return environments.FirstOrDefault(e => !e.IsSpecial());
    }

    /// <summary>구독이 유지되는 동안 5분마다 갱신 함수를 실행합니다.</summary>
    private void StartPeriodicRefresh(CurrencyPair currencyPair, Func<CurrencyPair, Task> refresh)
    {
        _ = Task.Run(async () =>
        {
            // The subscription is checked both before and after the delay, so a pair released
            // during the wait triggers no further refresh.
            while (IsSubscribed(currencyPair))
            {
                await Task.Delay(TimeSpan.FromMinutes(5)).ConfigureAwait(false);
                if (!IsSubscribed(currencyPair))
                    break;
                await refresh(currencyPair).ConfigureAwait(false);
            }
        });
    }

    private static readonly TimeSpan FundingPollInterval = TimeSpan.FromSeconds(25);

    /// <summary>
    /// UTC hours used by UtcNextFundingScheduleRoll when no exchange-supplied next funding time is
    /// available.
    /// </summary>
    private static readonly int[] StandardFundingUtcHours = [0, 8, 16];
}
