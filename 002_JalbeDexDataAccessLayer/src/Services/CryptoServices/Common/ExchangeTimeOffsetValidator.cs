namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

using Binance.Net.Interfaces.Clients;
using Microsoft.Extensions.Logging;
using Provider;
using ApplicationCore.Primitives.Interfaces.Initialization;
using ApplicationCore.Primitives.Interfaces.Notifications;
using ApplicationCore.Primitives.Enums.Notification;

/// <summary>
/// Validates the local system clock against the exchange server time.
/// A drift of two seconds or more raises a warning notification and a log entry.
/// </summary>
public class ExchangeTimeOffsetValidator : InitializableService
{
    /// <summary>
    /// Threshold is in milliseconds, matching the Unix-millisecond values compared below; a drift
    /// of exactly 2000 ms already triggers the warning.
    /// </summary>
    private const long ClockSkewWarningThreshold = 2000;

    private readonly IBinanceRestClient rest;
    private readonly IHandlingNotificationManager handlingNotificationManager;
    private readonly ILogger<ExchangeTimeOffsetValidator> logger;

    public ExchangeTimeOffsetValidator(ECC ecc, IHandlingNotificationManager handlingNotificationManager, ILogger<ExchangeTimeOffsetValidator> logger)
    {
        // The stateless client variant is used because only a single one-off server time request
        // is made.
        rest = ecc.Binance(ExchangeClientVariant.StatelessMisc).Rest;
        this.handlingNotificationManager = handlingNotificationManager;
        this.logger = logger;
    }

    protected override async Task InitializeService(CancellationToken ct = default)
    {
        var call = await rest.SpotApi.ExchangeData.GetServerTimeAsync(ct);

        // call.Data is only used once call.Success holds, since a failed request yields an unrelated
        // time.
        if (!call.Success)
        {
            return;
        }
        var serverUnix = new DateTimeOffset(call.Data).ToUnixTimeMilliseconds();
        // Math.Abs makes the check symmetric, so a local clock running ahead or behind warns
        // alike.
        if (Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - serverUnix) >= ClockSkewWarningThreshold)
        {
            handlingNotificationManager.ShowNotification(Localized.Name, Localized.ClockSkewDescription, NotificationType.Warning);
            logger.LogWarning(Localized.Name);
        }
    }
}
