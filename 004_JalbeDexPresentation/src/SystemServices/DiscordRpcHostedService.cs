/*
 * Publishes Discord Rich Presence as a hosted service. StartAsync reads an application id from
 * configuration; if it is usable, it creates and initializes an RPC client, records the start time
 * and pushes a presence built from configuration with localized fallbacks. It then subscribes to
 * localization changes so that the presence text is rebuilt in the new language. StopAsync calls
 * Dispose, which unsubscribes first and then clears and tears down the client. Failures during
 * start, refresh or shutdown are logged as warnings and are not rethrown.
 */
using DiscordRPC;
using DiscordRPC.Logging;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace JalbeDex.Presentation.SystemServices
{
	/// <summary>
	/// Provides Discord Rich Presence when an application id is configured.
	/// </summary>
	internal sealed partial class DiscordRpcHostedService : IHostedService, IDisposable
	{
		private readonly IConfiguration _configuration;
		private readonly ILogger<DiscordRpcHostedService> _logger;
		/// <summary>
		/// Null when presence is disabled, when initialization failed, or after Dispose;
		/// ApplyPresence and Dispose treat null as nothing to do.
		/// </summary>
		private DiscordRpcClient? _client;
		/// <summary>
		/// Set once in StartAsync and reused by every rebuilt presence, so a language change keeps
		/// the elapsed timer running.
		/// </summary>
		private DateTime _presenceStartedUtc;
		private bool _localizationSubscribed;

		public DiscordRpcHostedService(IConfiguration configuration, ILogger<DiscordRpcHostedService> logger)
		{
			_configuration = configuration;
			_logger = logger;
		}

		public Task StartAsync(CancellationToken cancellationToken)
		{
			var applicationId = _configuration[ConfigurationKey.ApplicationId];
			// A missing, blank or placeholder id creates no client, and the service still starts
			// normally.
			if (string.IsNullOrWhiteSpace(applicationId) || applicationId == PlaceholderApplicationId)
			{
				_logger.LogInformation("Discord Rich Presence disabled: no application id configured");
				return Task.CompletedTask;
			}

			try
			{
				_client = new DiscordRpcClient(applicationId)
				{
					Logger = new NullLogger()
				};

				_client.OnReady += OnReady;
				_client.OnError += OnError;
				_client.Initialize();

				_presenceStartedUtc = DateTime.UtcNow;
				ApplyPresence();

				// This subscription happens only after the first presence is applied; if anything
				// above throws, the flag stays false and Dispose skips the unsubscribe.
				L.Instance.LocalizationChanged += OnLocalizationChanged;
				_localizationSubscribed = true;
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Failed to initialize Discord Rich Presence; continuing without RPC");
				// The client may already exist when Initialize or ApplyPresence throws, so it is
				// disposed and nulled to leave the service disabled.
				_client?.Dispose();
				_client = null;
			}

			return Task.CompletedTask;
		}

		public Task StopAsync(CancellationToken cancellationToken)
		{
			Dispose();
			return Task.CompletedTask;
		}

		public void Dispose()
		{
			if (_localizationSubscribed)
			{
				L.Instance.LocalizationChanged -= OnLocalizationChanged;
				_localizationSubscribed = false;
			}

			if (_client is null)
				return;

			try
			{
				// The presence is cleared before deinitializing; if any step throws, the finally
				// block still nulls the client, so a second Dispose returns early.
				_client.ClearPresence();
				_client.Deinitialize();
				_client.Dispose();
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Failed to clear Discord Rich Presence during shutdown");
			}
			finally
			{
				_client = null;
			}
		}

		private void OnLocalizationChanged()
		{
			try
			{
				ApplyPresence();
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Failed to refresh Discord Rich Presence after language change");
			}
		}

		private void ApplyPresence()
		{
			_client?.SetPresence(BuildPresence());
		}

		private RichPresence BuildPresence()
		{
			var state = _configuration[ConfigurationKey.State];
			var detailsConfig = _configuration[ConfigurationKey.Details];
			var tooltip = _configuration[ConfigurationKey.LargeImageText];

			var localization = L.Instance;
			// Configured text wins over the localized strings, which is why a language change
			// needs a rebuild. Blank optional fields become null, and a blank large image key
			// falls back to the default key.
			var details = string.IsNullOrWhiteSpace(detailsConfig)
				? localization[TranslationKey.Applications]
				: detailsConfig;

			var largeImageText = string.IsNullOrWhiteSpace(tooltip)
				? localization[TranslationKey.JalbeDex]
				: tooltip;

			var largeImageKey = _configuration[ConfigurationKey.LargeImageKey];
			var smallImageKey = _configuration[ConfigurationKey.SmallImageKey];
			var smallImageText = _configuration[ConfigurationKey.SmallImageText];

			return new RichPresence
			{
				Details = details,
				State = string.IsNullOrWhiteSpace(state) ? null : state,
				Assets = new Assets
				{
					LargeImageKey = string.IsNullOrWhiteSpace(largeImageKey) ? DefaultLargeImageKey : largeImageKey,
					LargeImageText = largeImageText,
					SmallImageKey = string.IsNullOrWhiteSpace(smallImageKey) ? null : smallImageKey,
					SmallImageText = string.IsNullOrWhiteSpace(smallImageText) ? null : smallImageText
				},
				Timestamps = new Timestamps(_presenceStartedUtc)
			};
		}

		private void OnReady(object? sender, DiscordRPC.Message.ReadyMessage args)
		{
			_logger.LogInformation("Discord RPC connected as {User}", args.User.Username);
		}

		private void OnError(object? sender, DiscordRPC.Message.ErrorMessage args)
		{
			_logger.LogWarning("Discord RPC error {Code}: {Message}", args.Code, args.Message);
		}
	}
}
