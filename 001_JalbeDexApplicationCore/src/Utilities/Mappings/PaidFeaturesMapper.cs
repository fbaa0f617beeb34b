/*
 * Decides whether a watchlist filter tag, configuration area or tab content type is paid by lookup
 * in fixed static lists; tags use a list of free values, the others lists of paid values.
 */
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;

namespace JalbeDex.ApplicationCore.Utilities.Mappings;

public static class PaidFeaturesMapper
{
	private static readonly List<WatchlistFilterTag> FreeWatchlistFilterTags =
	[
		WatchlistFilterTag.Price,
		WatchlistFilterTag.Volume24h,
		WatchlistFilterTag.ChangePercent24h
	];

	private static readonly List<ConfigurationAreaType> PaidConfigurationAreas =
	[
		ConfigurationAreaType.CerberusConnections,
		ConfigurationAreaType.ScreenerGeneric
	];

	private static readonly List<InternalTabContentType> PaidTabContentTypes =
	[
		InternalTabContentType.Screener
	];

	/// <summary>
	/// This check is inverted, so any tag outside the three free ones counts as paid, including one
	/// added to the enum later.
	/// </summary>
	public static bool IsPaidFeature(WatchlistFilterTag type)
	{
		return !FreeWatchlistFilterTags.Contains(type);
	}

	/// <summary>
	/// Areas not listed count as free.
	/// </summary>
	public static bool IsPaidFeature(ConfigurationAreaType type)
	{
		return PaidConfigurationAreas.Contains(type);
	}

	public static bool IsPaidFeature(InternalTabContentType type)
	{
		return PaidTabContentTypes.Contains(type);
	}
}
