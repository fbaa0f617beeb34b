/*
 * Holds the state and configuration shared by a spreadsheet's interaction and rendering code,
 * raising change notifications for the mode and the highlighted row through SetProperty. The
 * constructor takes theme, hotkey and font settings from the application configuration and obtains
 * the shared palette. Subclasses supply the font size and hotkey handling, and may override the
 * mouse-down and cursor hooks, whose defaults decline.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Font;
using JalbeDex.ApplicationCore.Configurations.Hotkeys;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Themes;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.Controls.CommonWpfPlot;

namespace JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;

public abstract class SpreadsheetAdapter : NotifyPropertyChangedBase, IDisposable
{
    protected readonly ILogger _logger;
    protected readonly IHandlingNotificationManager _notificationManager;
    private readonly ICursorNotificationManager _cursorNotificationManager;
    private readonly IToolsTheme _toolsTheme;
    private readonly SpreadsheetPalette _spreadsheetPalette;
    private readonly HotKeysConfiguration _hotKeysConfiguration;
    private readonly FontFamilyConfiguration _fontFamilyConfiguration;

    public abstract int FontSize { get; }

    public abstract void ApplyAction(HotkeyAction action);

    public ICursorNotificationManager CursorNotificationManager => _cursorNotificationManager;

    public IToolsTheme ToolsTheme => _toolsTheme;

    public SpreadsheetPalette Palette => _spreadsheetPalette;

    public HotKeysConfiguration HotKeysConfiguration
    {
        get => _hotKeysConfiguration;
        init => _hotKeysConfiguration = value;
    }

    public FontFamilyConfiguration FontFamilyConfiguration => _fontFamilyConfiguration;

    public void Reset()
    {
    }

    public SpreadsheetAdapter(
        ILogger<SpreadsheetAdapter> logger,
        AppConfiguration appConfiguration,
        IHandlingNotificationManager notificationManager,
        ICursorNotificationManager cursorNotificationManager)
    {
        _notificationManager = notificationManager;
        _cursorNotificationManager = cursorNotificationManager;
        _logger = logger;

        _toolsTheme = appConfiguration.ThemesConfiguration.ToolsTheme;
        HotKeysConfiguration = appConfiguration.HotKeysConfiguration;
        _fontFamilyConfiguration = appConfiguration.FontFamilyConfiguration;

        // Instance returns the palette built by the first call, so this theme and configuration
        // only matter for the first adapter created.
        _spreadsheetPalette = SpreadsheetPalette.Instance(appConfiguration.ThemesConfiguration.ToolsTheme,
            appConfiguration);
    }

    private SpreadsheetMode _spreadsheetMode;

    public SpreadsheetMode SpreadsheetMode
    {
        get => _spreadsheetMode;
        set => SetProperty(ref _spreadsheetMode, value, nameof(SpreadsheetMode));
    }

    /// <summary>
    /// Plain field, not a notifying property; BaseSpreadsheetInteraction.MouseUp reads it before
    /// restoring the hover highlight.
    /// </summary>
    public bool IsMouseOver;

    /// <summary>
    /// Scale against a 12-point base: FontSize 16 gives 0.75. FontSize 0 gives positive infinity,
    /// because the division is done in float.
    /// </summary>
    public float FontSizeMult => 12f / FontSize;

    /// <summary>
    /// Bound for HighlightedYCoordinate; changing it does not re-check a highlight already stored.
    /// </summary>
    public int RowsCount;

    private double? _highlightedYCoordinate;

    public double? HighlightedYCoordinate
    {
        get => _highlightedYCoordinate;
        // Rounds using Math.Round's default to-even midpoint rule and nulls values whose magnitude
        // exceeds RowsCount - 1. With RowsCount 10, -3.4 becomes -3 and is kept, -2.5 becomes -2,
        // and -9.6 becomes -10 and is nulled. With RowsCount 0, every value is nulled.
        set
        {
            double? newValue = null;
            if (value != null)
            {
                newValue = Math.Round(value.Value);
                if (Math.Abs(newValue.Value) > RowsCount - 1)
                {
                    newValue = null;
                }
            }

            SetProperty(ref _highlightedYCoordinate, newValue, nameof(HighlightedYCoordinate));
        }
    }

    public Action<(int Index, SpreadsheetSortMode SortMode)>? ApplySortByColumn;

    public Action? ShowContextMenu;

    /// <summary>
    /// Returning true makes BaseSpreadsheetInteraction.MouseDown skip row selection, dragging and
    /// mouse-key actions.
    /// </summary>
    public virtual bool TryHandleCustomMouseDown(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
    {
        return false;
    }

    public virtual bool TryGetCursorOverride(DpiMousePosition dpiMousePosition, out Cursor? cursor)
    {
        cursor = null;
        return false;
    }

    public void Dispose()
    {
    }
}
