using System.Reflection;
using System.Runtime.CompilerServices;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;
using JalbeDex.Presentation.SystemSpecific;
using Xunit;

namespace JalbeDex.Tests.DataAccessLayer;

/// <summary>
/// A screener alert as ScreenerService hands it to 004's HandlingNotificationManager: the triggers AlertTriggerEvaluator maps,
/// each shown with its value (the manager's toasts need WPF, so its text is read without them).
/// </summary>
public class ScreenerAlertTests
{
    [Fact]
    public void A_triggered_hourly_change_alert_shows_the_change()
    {
        var market = new ScreenerGenericConfiguration().GetMarketConfiguration(CommonExchangeType.Binance, MarketType.Futures)!;
        market.MinChangePercent1hEnabled = true;
        market.MinChangePercent1h = 5;
        var notification = new ScreenerSocketNotificationInternal { Symbol = "BTCUSDT", IsFutures = true, ChangePercent1h = -12.5m };

        var trigger = Assert.Single(AlertTriggerEvaluator.MapTriggeredAlerts(notification, market), x => x.Value).Key;
        var shown = (string)typeof(HandlingNotificationManager).GetMethod("FormatTriggeredParameter", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(RuntimeHelpers.GetUninitializedObject(typeof(HandlingNotificationManager)), [trigger, notification])!;

        Assert.EndsWith($": {-12.5m:F2}%", shown);
    }
}
