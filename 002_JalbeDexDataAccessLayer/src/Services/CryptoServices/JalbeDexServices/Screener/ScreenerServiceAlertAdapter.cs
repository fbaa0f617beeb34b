/*
 * Starts or stops the shared ScreenerService depending on whether any screener notification is
 * enabled. Initialization subscribes to notification-area changes and applies the current state,
 * and each later change re-evaluates it. The lock guards only the started flag: the flag is
 * flipped inside it, while Initialize and StopAsync run outside it. Of two overlapping calls
 * wanting the same state, only the first proceeds.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Extensions;
using JalbeDex.ApplicationCore.Primitives.Enums;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;


#nullable enable

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;

public class ScreenerServiceAlertAdapter : InitializableService
{
	private readonly ScreenerService screenerService;

	private readonly ScreenerGenericConfiguration screenerConfig;

	private bool isScreenerServiceStarted = false;

	private readonly Lock notificationsLock = new();

	public ScreenerServiceAlertAdapter(AppConfiguration appConfiguration, ScreenerService screenerService)
	{
		screenerConfig = appConfiguration.ScreenerGenericConfiguration;
		this.screenerService = screenerService;
	}

	protected override async Task InitializeService(CancellationToken ct = default)
	{
		// Remove-then-add prevents duplicate handlers if initialization runs again.
		screenerConfig.ScreenerNotificationsAreaChanged -= ScreenerNotificationsAreaChanged;
		screenerConfig.ScreenerNotificationsAreaChanged += ScreenerNotificationsAreaChanged;
		await UpdateServiceState();
	}

	private void ScreenerNotificationsAreaChanged()
	{
		// Fire-and-forget, because the event handler cannot await.
		_ = UpdateServiceState();
	}

	private async Task UpdateServiceState()
	{
		if (screenerConfig.IsAnyNotificationEnabled)
		{
			using (notificationsLock.EnterScope())
			{
				if (isScreenerServiceStarted) return;
				// The flag is set before Initialize is awaited, so a concurrent call returns
				// early. If Initialize throws, the flag remains true.
				isScreenerServiceStarted = true;
			}
			await screenerService.Initialize();
		}
		else
		{
			using (notificationsLock.EnterScope())
			{
				if (!isScreenerServiceStarted) return;
				// Likewise, it is cleared before StopAsync, so only one caller stops the service.
				isScreenerServiceStarted = false;
			}
			await screenerService.StopAsync();
		}
	}
}
