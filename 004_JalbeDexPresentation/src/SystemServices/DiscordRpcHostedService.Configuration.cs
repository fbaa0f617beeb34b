namespace JalbeDex.Presentation.SystemServices
{
	internal sealed partial class DiscordRpcHostedService
	{
		/// <summary>
		/// Value an unfilled configuration carries instead of a real application id.
		/// </summary>
		private const string PlaceholderApplicationId = "0";

		/// <summary>
		/// Asset shown as the large image when the configuration names none.
		/// </summary>
		private const string DefaultLargeImageKey = "logo";

		/// <summary>
		/// Keys of the "DiscordRpc" section of the host configuration (appsettings.json, environment).
		/// </summary>
		private static class ConfigurationKey
		{
			public const string ApplicationId = "DiscordRpc:ApplicationId";
			public const string State = "DiscordRpc:State";
			public const string Details = "DiscordRpc:Details";
			public const string LargeImageKey = "DiscordRpc:LargeImageKey";
			public const string LargeImageText = "DiscordRpc:LargeImageText";
			public const string SmallImageKey = "DiscordRpc:SmallImageKey";
			public const string SmallImageText = "DiscordRpc:SmallImageText";
		}
	}
}
