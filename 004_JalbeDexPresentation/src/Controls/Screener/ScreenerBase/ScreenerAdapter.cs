/*
 * Holds the state shared by the screener plot, its interaction, renderer and handlers:
 * configuration sections taken from AppConfiguration, the theme and palette, hotkey settings,
 * display precision, screener mode and the highlighted Y coordinate. Precision, mode and highlight
 * changes go through SetProperty of the notifying base class. Per-pair trade thresholds are read
 * from the market configuration selected by the pair's exchange and market type. Precision can be
 * stepped along ScreenerUtilities.PrecisionSteps.
 */
using System;
using JalbeDex.ApplicationCore.Configurations.Font;
using JalbeDex.ApplicationCore.Configurations.Hotkeys;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Screener;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Themes;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.Controls.Screener.Utilities;
using AppConfiguration = JalbeDex.ApplicationCore.Configurations.AppConfiguration;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerBase;

public class ScreenerAdapter : NotifyPropertyChangedBase, IDisposable
{
    private readonly ScreenerGenericConfiguration screenerGenericConfiguration;

    public ScreenerGenericConfiguration GenericConfiguration => screenerGenericConfiguration;
    public FontFamilyConfiguration FontFamilyConfiguration { get; }
    public readonly IHandlingNotificationManager _notificationManager;

    public ScreenerPalette Palette;
    private readonly IToolsTheme theme;

    public IToolsTheme Theme => theme;
    private readonly HotKeysConfiguration hotKeysConfiguration;

    public HotKeysConfiguration HotKeysConfiguration
    {
        get => hotKeysConfiguration;
        init => hotKeysConfiguration = value;
    }

    public double RowSize = 1;
    private decimal precision = 0.001m;

    public bool IsMouseOver = false;

    public ScreenerAdapter(
        HotKeysConfiguration hotKeysConfiguration,
        IToolsTheme theme,
        AppConfiguration appConfiguration,
        IHandlingNotificationManager notificationManager
    )
    {
        _notificationManager = notificationManager;
        screenerGenericConfiguration = appConfiguration.ScreenerGenericConfiguration;
        FontFamilyConfiguration = appConfiguration.FontFamilyConfiguration;
        this.theme = theme;
        HotKeysConfiguration = hotKeysConfiguration;

        // The palette comes from ScreenerPalette.Instance with the theme and the whole application
        // configuration; renderers read colours and paints through this field.
        Palette = ScreenerPalette.Instance(theme, appConfiguration);
    }

    /// <summary>
    /// Возвращает значение для пороговой классификации сделок на СРЕДНИЕ.
    /// </summary>
    /// <param name="currencyPair">Торговая пара, для которой выполняется классификация.</param>
    /// <returns>Порог средней сделки в базовой валюте.</returns>
    public decimal MediumQuantityThreshold(CurrencyPair currencyPair)
    {
        // Only the pair's ExchangeType and MarketType are used as keys, so every pair on the same
        // exchange and market gets the same threshold.
        return GenericConfiguration.GetMarketConfiguration(currencyPair.ExchangeType, currencyPair.MarketType).MediumQuantityThreshold;
    }

    /// <summary>
    /// Возвращает текущий порог классификации сделок
    /// как КРУПНЫЕ для указанной торговой пары.
    /// </summary>
    /// <param name="currencyPair">Торговая пара, для которой выполняется классификация.</param>
    /// <returns>Порог крупности сделки в базовой валюте.</returns>
    public decimal LargeQuantityThreshold(CurrencyPair currencyPair)
    {
        return GenericConfiguration.GetMarketConfiguration(currencyPair.ExchangeType, currencyPair.MarketType).LargeQuantityThreshold;
    }

    public int FontSize => GenericConfiguration.FontSize;
    /// <summary>
    /// Scales against a 12-point base: FontSize 12 gives 1, and FontSize 24 gives 0.5.
    /// ScreenerMapWpfPlot multiplies its Y span by this value, so a larger font shows fewer
    /// coordinate units in the same height.
    /// </summary>
    public float FontSizeMult => 12 / (float)FontSize;

    private double? highlightedYCoordinate = null;

    /// <summary>
    /// The value is rounded to a whole coordinate with Math.Round's default to-even rule (2.5
    /// becomes 2, 3.5 becomes 4). Pointer moves within one unit therefore store the same value.
    /// </summary>
    public double? HighlightedYCoordinate
    {
        get => highlightedYCoordinate;
        set
        {
            double? newValue = null;
            if (value is not null) newValue = Math.Round(value.Value);
            SetProperty(ref highlightedYCoordinate, newValue);
        }
    }

    private ScreenerMode screenerMode = ScreenerMode.Default;

    public ScreenerMode ScreenerMode
    {
        get => screenerMode;
        set => SetProperty(ref screenerMode, value);
    }

    public decimal Precision
    {
        get => precision;
        set => SetProperty(ref precision, value);
    }


    public void IncreasePrecision()
    {
        // The current value is first mapped to the index that TradeUtilities.FindClosestIndex
        // returns in PrecisionSteps. The index then moves one position toward the end of the list
        // and is clamped to the last entry.
        int index = TradeUtilities.FindClosestIndex(ScreenerUtilities.PrecisionSteps, Precision);
        index = Math.Min(ScreenerUtilities.PrecisionSteps.Count - 1, index + 1);
        Precision = ScreenerUtilities.PrecisionSteps[index];
    }

    public void DecreasePrecision()
    {
        // Uses the same mapping but moves one position toward the start, clamped at 0, so repeated
        // calls at the first step keep Precision there.
        int index = TradeUtilities.FindClosestIndex(ScreenerUtilities.PrecisionSteps, Precision);
        index = Math.Max(0, index - 1);
        Precision = ScreenerUtilities.PrecisionSteps[index];
    }

    public void ApplyAction(HotkeyAction action)
    {
    }

    public void Dispose()
    {
    }
}
