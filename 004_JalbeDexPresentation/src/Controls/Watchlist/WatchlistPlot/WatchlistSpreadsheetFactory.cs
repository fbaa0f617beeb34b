/*
 * Builds the row data and column layout for the watchlist spreadsheet. Columns come from a fixed
 * descriptor table: the requested ones are kept, sorted by index, given percentage start/end
 * ranges from their widths and given headers translated through L.Instance. Each row stores text,
 * a numeric value and a theme color in dictionaries keyed by that same column index. GetRowSetters
 * picks per-column setter delegates. BuildRow writes the market label at index 0 and then runs the
 * setters, and UpdateRow reruns them on an existing row. Setters write to hard-coded indices that
 * must match the ColumnIndex values in AllColumnDescriptors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;
using System.Globalization;

namespace JalbeDex.Presentation.Controls.Watchlist.WatchlistPlot;

public static class WatchlistSpreadsheetFactory
{
	/// <summary>
	/// Stores the numeric value and colors the cell by its sign alone. For example, -0.5 gives the
	/// decreased color, 0.5 the increased color and exactly 0 gives Primary. It is used for every
	/// numeric column, including price-free ones such as volume, trade counts and correlation.
	/// </summary>
	private static void AssignPercentData(DisplayedWatchlistRow row, int columnIndex, decimal value)
	{
		row.DecimalsData[columnIndex] = value;
		if (value > 0)
		{
			row.ColorData[columnIndex] = ThemeColorType.SpreadsheetValueIncreasedText;
			return;
		}
		if (value < 0)
		{
			row.ColorData[columnIndex] = ThemeColorType.SpreadsheetValueDecreasedText;
			return;
		}
		row.ColorData[columnIndex] = ThemeColorType.Primary;
	}

	/// <summary>
	/// Returns a closure over the given service, so the funding setter can sit in the same list as
	/// the static setters. Non-futures pairs are skipped, so their column 17 is never written.
	/// </summary>
	private static Action<DisplayedWatchlistRow> BuildFundingSetter(IFundingService fundingService)
	{
		return delegate(DisplayedWatchlistRow row)
		{
			if (row.CurrencyPair.MarketType != MarketType.Futures)
			{
				return;
			}
			// When the service returns null, column 17 keeps whatever an earlier UpdateRow wrote
			// there.
			FundingData fundingData = fundingService.GetFunding(row.CurrencyPair);
			if (fundingData != null)
			{
				// The rate is scaled by 100 before display, so a rate of 0.0001 becomes 0.01 and
				// is shown as "0.01%". The text is rounded to four places, but the stored value is
				// not rounded.
				decimal ratePercent = fundingData.Rate * 100m;
				row.StringData[17] = Math.Round(ratePercent, 4).ToString(CultureInfo.InvariantCulture) + "%";
				WatchlistSpreadsheetFactory.AssignPercentData(row, 17, ratePercent);
			}
		};
	}

	/// <summary>
	/// The three dictionaries start empty, so any column whose setter skips (null metric,
	/// non-futures funding) simply has no entry in the new row.
	/// </summary>
	public static DisplayedWatchlistRow BuildRow(CurrencyPair cp, IReadOnlyList<Action<DisplayedWatchlistRow>> actions)
	{
		DisplayedWatchlistRow displayedWatchlistRow = new DisplayedWatchlistRow
		{
			CurrencyPair = cp,
			StringData = new Dictionary<int, string>(),
			ColorData = new Dictionary<int, ThemeColorType>(),
			DecimalsData = new Dictionary<int, decimal>()
		};
		WatchlistSpreadsheetFactory.ApplyAction(displayedWatchlistRow, actions);
		return displayedWatchlistRow;
	}

	/// <summary>
	/// Runs the setters in list order on the same row. Each setter only overwrites its own keys, so
	/// columns it skips keep their previous values.
	/// </summary>
	public static void UpdateRow(DisplayedWatchlistRow row, IReadOnlyList<Action<DisplayedWatchlistRow>> actions)
	{
		foreach (Action<DisplayedWatchlistRow> action in actions)
		{
			action(row);
		}
	}

	private static void ApplyAction(DisplayedWatchlistRow row, IReadOnlyList<Action<DisplayedWatchlistRow>> actions)
	{
		// Column 0 is the market label: the first letter of the MarketType name, uppercased, then
		// " / " and the display symbol. For example, Futures with symbol X gives "F / X". This is
		// written only when a row is built, never by UpdateRow.
		row.StringData[0] = $"{row.CurrencyPair.MarketType.ToString().ToUpper()[0]}{" / "}{row.CurrencyPair.DisplaySymbol}";
		WatchlistSpreadsheetFactory.UpdateRow(row, actions);
	}

	/// <summary>
	/// Turns relative widths into percentage ranges that tile 0–100. For example, widths 1.5, 1 and
	/// 1 give a total of 3.5 and the ranges 0–42.86, 42.86–71.43 and 71.43–100.
	/// </summary>
	private static List<DisplayedSpreadsheetColumn> BuildColumnsFromDescriptors(IReadOnlyList<SpreadsheetColumnDescriptor> descriptors)
	{
		int count = descriptors.Count;
		List<DisplayedSpreadsheetColumn> list = new List<DisplayedSpreadsheetColumn>(count);
		// An empty descriptor list returns before any share is computed, so the 100 / count
		// fallback is never reached with count 0.
		if (count == 0)
		{
			return list;
		}
		// Negative widths count as 0, both here and in each share below, so the shares still add
		// up to 100.
		double totalWidth = descriptors.Sum((SpreadsheetColumnDescriptor d) => Math.Max(0.0, d.Width));
		double previousEnd = 0.0;
		int columnNumber = 0;
		L instance = L.Instance;
		foreach (SpreadsheetColumnDescriptor descriptor in descriptors)
		{
			columnNumber++;
			bool isLast = columnNumber == count;
			double start = previousEnd;
			// If every width is 0 or negative, each column gets an equal share of 100 / count.
			double share = ((totalWidth > 0.0) ? (100.0 * Math.Max(0.0, descriptor.Width) / totalWidth) : (100.0 / count));
			// The last column is pinned to end at 100, so floating-point rounding in the running
			// sum cannot leave a gap or overshoot at the right edge.
			double end = (isLast ? 100.0 : (start + share));
			list.Add(new DisplayedSpreadsheetColumn(start, end, descriptor.ColumnIndex, instance[descriptor.TranslationKey], descriptor.TranslationKey, descriptor.SortMode));
			previousEnd = end;
		}
		return list;
	}

	/// <summary>
	/// Rewrites header text in place from each column's stored TranslationKey. Existing column
	/// objects can be relabelled after a language change without rebuilding their ranges.
	/// </summary>
	public static void ApplyLanguageToColumns(IReadOnlyCollection<DisplayedSpreadsheetColumn> columns)
	{
		L instance = L.Instance;
		foreach (DisplayedSpreadsheetColumn column in columns)
		{
			column.HeaderText = instance[column.TranslationKey];
		}
	}

	/// <summary>
	/// Filters the fixed table by casting each ColumnIndex to WatchlistColumn. Columns therefore
	/// always appear in index order, whatever order or duplicates the request has. Requested values
	/// with no descriptor are ignored.
	/// </summary>
	public static List<DisplayedSpreadsheetColumn> BuildColumns(IReadOnlyList<WatchlistColumn> watchlistColumns)
	{
		return WatchlistSpreadsheetFactory.BuildColumnsFromDescriptors(descriptors: WatchlistSpreadsheetFactory.AllColumnDescriptors.Where((SpreadsheetColumnDescriptor d) => watchlistColumns.Contains((WatchlistColumn)d.ColumnIndex)).OrderBy((SpreadsheetColumnDescriptor d) => d.ColumnIndex)
			.ToArray());
	}

	/// <summary>
	/// Maps each column that can be filled from ScreenerMetricsUtils to its setter. Market is
	/// absent because ApplyAction writes column 0. Funding is absent because it needs a service and
	/// is added separately in GetRowSetters.
	/// </summary>
	private static Dictionary<WatchlistColumn, Action<DisplayedWatchlistRow>> FixedSetters { get; } = new Dictionary<WatchlistColumn, Action<DisplayedWatchlistRow>>
	{
		{
			WatchlistColumn.Price,
			WatchlistSpreadsheetFactory.SetPrice
		},
		{
			WatchlistColumn.Vol24h,
			WatchlistSpreadsheetFactory.SetVolume
		},
		{
			WatchlistColumn.ChangePercent1h,
			WatchlistSpreadsheetFactory.SetChange1h
		},
		{
			WatchlistColumn.ChangePercent4h,
			WatchlistSpreadsheetFactory.SetChange4h
		},
		{
			WatchlistColumn.ChangePercent24h,
			WatchlistSpreadsheetFactory.SetChange24h
		},
		{
			WatchlistColumn.Natr,
			WatchlistSpreadsheetFactory.SetNatr
		},
		{
			WatchlistColumn.BtcCorr,
			WatchlistSpreadsheetFactory.SetCorrelation
		},
		{
			WatchlistColumn.RelativeVolume,
			WatchlistSpreadsheetFactory.SetRelativeVolume
		},
		{
			WatchlistColumn.Volatility,
			WatchlistSpreadsheetFactory.SetVolatility
		},
		{
			WatchlistColumn.VolatilityExpand,
			WatchlistSpreadsheetFactory.SetVolatilityExpand
		},
		{
			WatchlistColumn.ImpulsePercent,
			WatchlistSpreadsheetFactory.SetImpulse
		},
		{
			WatchlistColumn.Trades5m,
			WatchlistSpreadsheetFactory.SetTrades5m
		},
		{
			WatchlistColumn.Trades1h,
			WatchlistSpreadsheetFactory.SetTrades1h
		},
		{
			WatchlistColumn.Trades4h,
			WatchlistSpreadsheetFactory.SetTrades4h
		},
		{
			WatchlistColumn.Trades24h,
			WatchlistSpreadsheetFactory.SetTrades24h
		},
		{
			WatchlistColumn.VolumeExpand,
			WatchlistSpreadsheetFactory.SetVolumeExpand
		}
	};

	/// <summary>
	/// Price has no null case. The text uses PlotUtilities.CurrencyValueFormat with the invariant
	/// culture, and the raw price is stored for sorting but no color is assigned.
	/// </summary>
	private static void SetPrice(DisplayedWatchlistRow row)
	{
		decimal marketPrice = ScreenerMetricsUtils.GetMarketPrice(row.CurrencyPair);
		row.StringData[1] = marketPrice.ToString(PlotUtilities.CurrencyValueFormat, CultureInfo.InvariantCulture);
		row.DecimalsData[1] = marketPrice;
	}

	/// <summary>
	/// Volume uses the shared quantity formatting, and its color is chosen by sign like the percent
	/// columns.
	/// </summary>
	private static void SetVolume(DisplayedWatchlistRow row)
	{
		decimal volume24h = ScreenerMetricsUtils.GetVolume24h(row.CurrencyPair);
		row.StringData[2] = PlotUtilities.GetQuantityText(volume24h, isThousandsReduced: true, 4);
		WatchlistSpreadsheetFactory.AssignPercentData(row, 2, volume24h);
	}

	/// <summary>
	/// A null metric leaves column 3 untouched. Math.Round on decimal rounds halves to even, so
	/// 1.225 shows as "1.22%" and 1.235 as "1.24%".
	/// </summary>
	private static void SetChange1h(DisplayedWatchlistRow row)
	{
		decimal? metric = ScreenerMetricsUtils.GetChangePercent1h(row.CurrencyPair);
		if (metric.HasValue)
		{
			decimal value = metric.GetValueOrDefault();
			row.StringData[3] = Math.Round(value, 2).ToString(CultureInfo.InvariantCulture) + "%";
			WatchlistSpreadsheetFactory.AssignPercentData(row, 3, value);
		}
	}

	private static void SetChange4h(DisplayedWatchlistRow row)
	{
		decimal? metric = ScreenerMetricsUtils.GetChangePercent4h(row.CurrencyPair);
		if (metric.HasValue)
		{
			decimal value = metric.GetValueOrDefault();
			row.StringData[4] = Math.Round(value, 2).ToString(CultureInfo.InvariantCulture) + "%";
			WatchlistSpreadsheetFactory.AssignPercentData(row, 4, value);
		}
	}

	/// <summary>
	/// The 24h change is non-nullable here, so column 5 is written on every call.
	/// </summary>
	private static void SetChange24h(DisplayedWatchlistRow row)
	{
		decimal changePercent24h = ScreenerMetricsUtils.GetChangePercent24h(row.CurrencyPair);
		row.StringData[5] = Math.Round(changePercent24h, 2).ToString(CultureInfo.InvariantCulture) + "%";
		WatchlistSpreadsheetFactory.AssignPercentData(row, 5, changePercent24h);
	}

	private static void SetNatr(DisplayedWatchlistRow row)
	{
		decimal? metric = ScreenerMetricsUtils.GetNatr(row.CurrencyPair);
		if (metric.HasValue)
		{
			decimal value = metric.GetValueOrDefault();
			row.StringData[6] = Math.Round(value, 2).ToString(CultureInfo.InvariantCulture) + "%";
			WatchlistSpreadsheetFactory.AssignPercentData(row, 6, value);
		}
	}

	/// <summary>
	/// Correlation is shown as a plain rounded number with no "%" suffix, unlike the neighbouring
	/// columns.
	/// </summary>
	private static void SetCorrelation(DisplayedWatchlistRow row)
	{
		decimal? metric = ScreenerMetricsUtils.GetBtcCorrelation(row.CurrencyPair);
		if (metric.HasValue)
		{
			decimal value = metric.GetValueOrDefault();
			row.StringData[7] = Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
			WatchlistSpreadsheetFactory.AssignPercentData(row, 7, value);
		}
	}

	private static void SetRelativeVolume(DisplayedWatchlistRow row)
	{
		decimal? metric = ScreenerMetricsUtils.GetRelativeVolume(row.CurrencyPair);
		if (metric.HasValue)
		{
			decimal value = metric.GetValueOrDefault();
			row.StringData[8] = Math.Round(value, 2).ToString(CultureInfo.InvariantCulture) + "%";
			WatchlistSpreadsheetFactory.AssignPercentData(row, 8, value);
		}
	}

	private static void SetVolatility(DisplayedWatchlistRow row)
	{
		decimal? metric = ScreenerMetricsUtils.GetVolatility(row.CurrencyPair);
		if (metric.HasValue)
		{
			decimal value = metric.GetValueOrDefault();
			row.StringData[9] = Math.Round(value, 2).ToString(CultureInfo.InvariantCulture) + "%";
			WatchlistSpreadsheetFactory.AssignPercentData(row, 9, value);
		}
	}

	private static void SetVolatilityExpand(DisplayedWatchlistRow row)
	{
		decimal? metric = ScreenerMetricsUtils.GetVolatilityExpand(row.CurrencyPair);
		if (metric.HasValue)
		{
			decimal value = metric.GetValueOrDefault();
			row.StringData[10] = Math.Round(value, 2).ToString(CultureInfo.InvariantCulture) + "%";
			WatchlistSpreadsheetFactory.AssignPercentData(row, 10, value);
		}
	}

	private static void SetImpulse(DisplayedWatchlistRow row)
	{
		decimal? metric = ScreenerMetricsUtils.GetImpulsePercent(row.CurrencyPair);
		if (metric.HasValue)
		{
			decimal value = metric.GetValueOrDefault();
			row.StringData[11] = Math.Round(value, 2).ToString(CultureInfo.InvariantCulture) + "%";
			WatchlistSpreadsheetFactory.AssignPercentData(row, 11, value);
		}
	}

	/// <summary>
	/// The trade-count columns (12–15) use quantity text rather than percent text, but they share
	/// the null-skip and sign-coloring pattern.
	/// </summary>
	private static void SetTrades5m(DisplayedWatchlistRow row)
	{
		decimal? metric = ScreenerMetricsUtils.GetTrades5m(row.CurrencyPair);
		if (metric.HasValue)
		{
			decimal value = metric.GetValueOrDefault();
			row.StringData[12] = PlotUtilities.GetQuantityText(value, isThousandsReduced: true, 4);
			WatchlistSpreadsheetFactory.AssignPercentData(row, 12, value);
		}
	}

	private static void SetTrades1h(DisplayedWatchlistRow row)
	{
		decimal? metric = ScreenerMetricsUtils.GetTrades1h(row.CurrencyPair);
		if (metric.HasValue)
		{
			decimal value = metric.GetValueOrDefault();
			row.StringData[13] = PlotUtilities.GetQuantityText(value, isThousandsReduced: true, 4);
			WatchlistSpreadsheetFactory.AssignPercentData(row, 13, value);
		}
	}

	private static void SetTrades4h(DisplayedWatchlistRow row)
	{
		decimal? metric = ScreenerMetricsUtils.GetTrades4h(row.CurrencyPair);
		if (metric.HasValue)
		{
			decimal value = metric.GetValueOrDefault();
			row.StringData[14] = PlotUtilities.GetQuantityText(value, isThousandsReduced: true, 4);
			WatchlistSpreadsheetFactory.AssignPercentData(row, 14, value);
		}
	}

	private static void SetTrades24h(DisplayedWatchlistRow row)
	{
		decimal? metric = ScreenerMetricsUtils.GetTrades24h(row.CurrencyPair);
		if (metric.HasValue)
		{
			decimal value = metric.GetValueOrDefault();
			row.StringData[15] = PlotUtilities.GetQuantityText(value, isThousandsReduced: true, 4);
			WatchlistSpreadsheetFactory.AssignPercentData(row, 15, value);
		}
	}

	/// <summary>
	/// Volume expansion is shown without a "%" suffix.
	/// </summary>
	private static void SetVolumeExpand(DisplayedWatchlistRow row)
	{
		decimal? metric = ScreenerMetricsUtils.GetVolumeExpand(row.CurrencyPair);
		if (metric.HasValue)
		{
			decimal value = metric.GetValueOrDefault();
			row.StringData[16] = Math.Round(value, 2).ToString(CultureInfo.InvariantCulture) ?? "";
			WatchlistSpreadsheetFactory.AssignPercentData(row, 16, value);
		}
	}

	/// <summary>
	/// The returned list holds one setter per requested column found in FixedSetters. Requested
	/// columns with no setter, such as Market, contribute nothing. Funding is appended last, and
	/// only when both the column is requested and a service is supplied. Without a service, column
	/// 17 stays empty.
	/// </summary>
	public static IReadOnlyList<Action<DisplayedWatchlistRow>> GetRowSetters(IReadOnlyList<WatchlistColumn> watchlistColumns, IFundingService? fundingService = null)
	{
		List<Action<DisplayedWatchlistRow>> list = WatchlistSpreadsheetFactory.FixedSetters.Where<KeyValuePair<WatchlistColumn, Action<DisplayedWatchlistRow>>>((KeyValuePair<WatchlistColumn, Action<DisplayedWatchlistRow>> kvp) => watchlistColumns.Contains(kvp.Key)).Select((KeyValuePair<WatchlistColumn, Action<DisplayedWatchlistRow>> kvp) => kvp.Value).ToList();
		if (watchlistColumns.Contains(WatchlistColumn.Funding) && fundingService != null)
		{
			list.Add(WatchlistSpreadsheetFactory.BuildFundingSetter(fundingService));
		}
		return list;
	}

	/// <summary>
	/// Each entry's position matches its ColumnIndex, and those indices are the keys the setters
	/// write to. Market is the only wider column at 1.5. BuildColumns sorts by ColumnIndex, so the
	/// index values, not the array position, decide the on-screen order.
	/// </summary>
	private static readonly SpreadsheetColumnDescriptor[] AllColumnDescriptors = new SpreadsheetColumnDescriptor[18]
	{
		new SpreadsheetColumnDescriptor(0, TranslationKey.Market, 1.5),
		new SpreadsheetColumnDescriptor(1, TranslationKey.Price, 1.0),
		new SpreadsheetColumnDescriptor(2, TranslationKey.WatchlistVolume24HChangeShort, 1.0),
		new SpreadsheetColumnDescriptor(3, TranslationKey.WatchlistPriceChange1HShort, 1.0),
		new SpreadsheetColumnDescriptor(4, TranslationKey.WatchlistPriceChange4HShort, 1.0),
		new SpreadsheetColumnDescriptor(5, TranslationKey.WatchlistPriceChange24HShort, 1.0),
		new SpreadsheetColumnDescriptor(6, TranslationKey.WatchlistNATRShort, 1.0),
		new SpreadsheetColumnDescriptor(7, TranslationKey.WatchlistBtcCorrShort, 1.0),
		new SpreadsheetColumnDescriptor(8, TranslationKey.WatchlistRelativeVolumeShort, 1.0),
		new SpreadsheetColumnDescriptor(9, TranslationKey.WatchlistVolatilityShort, 1.0),
		new SpreadsheetColumnDescriptor(10, TranslationKey.WatchlistVolatilityExpandShort, 1.0),
		new SpreadsheetColumnDescriptor(11, TranslationKey.WatchlistImpulsePercentShort, 1.0),
		new SpreadsheetColumnDescriptor(12, TranslationKey.WatchlistTrades5mThresholdShort, 1.0),
		new SpreadsheetColumnDescriptor(13, TranslationKey.WatchlistTrades1hThresholdShort, 1.0),
		new SpreadsheetColumnDescriptor(14, TranslationKey.WatchlistTrades4hThresholdShort, 1.0),
		new SpreadsheetColumnDescriptor(15, TranslationKey.WatchlistTrades24hThresholdShort, 1.0),
		new SpreadsheetColumnDescriptor(16, TranslationKey.WatchlistVolumeExpandThresholdShort, 1.0),
		new SpreadsheetColumnDescriptor(17, TranslationKey.WatchlistFundingShort, 1.0)
	};

	/// <summary>
	/// SortMode defaults to the enum's zero value, and no entry in the table overrides it.
	/// </summary>
	private readonly record struct SpreadsheetColumnDescriptor(int ColumnIndex, TranslationKey TranslationKey, double Width, SpreadsheetSortMode SortMode = default);
}
