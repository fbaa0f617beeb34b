/*
 * Watchlist flavour of the spreadsheet adapter. It adds the watchlist configuration and funding
 * service, and exposes delegate slots that other code fills so the shared spreadsheet pipeline can
 * reach watchlist behaviour. The overridden hooks for mouse down, cursor choice and hotkey actions
 * defer to those delegates and do nothing when a slot is empty. The group picker, sort-by-flag and
 * flag-header state go through the base SetProperty.
 */
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;

namespace JalbeDex.Presentation.Controls.Watchlist.WatchlistBase;

public class WatchlistAdapter : SpreadsheetAdapter
{
    private readonly WatchlistGenericConfiguration _watchlistGenericConfiguration;
    private readonly IFundingService _fundingService;

    public WatchlistGenericConfiguration GenericConfiguration => _watchlistGenericConfiguration;

    public IFundingService FundingService => _fundingService;

    /// <summary>
    /// Invoked with true only for LinkPairPrevTimeframe, and with false for the other link actions
    /// in ApplyAction.
    /// </summary>
    public Action<bool>? SetCurrencyPairToLink;

    public Action? ToggleSymbolSearch;

    public Action? ToggleSortByFlag;

    public Action<CurrencyPair>? CopyTickerRequested;

    public WatchlistAdapter(ILogger<SpreadsheetAdapter> logger,
                            AppConfiguration appConfiguration,
                            IHandlingNotificationManager notificationManager,
                            ICursorNotificationManager cursorNotificationManager,
                            IFundingService fundingService) : base(logger, appConfiguration, notificationManager, cursorNotificationManager)
    {
        // The configuration object is read once here; FontSize and GenericConfiguration keep using
        // this instance.
        _watchlistGenericConfiguration = appConfiguration.WatchlistGenericConfiguration;
        _fundingService = fundingService;
    }

    /// <summary>
    /// Set from outside; TryHandleCustomMouseDown reports a press as handled only when this returns
    /// true.
    /// </summary>
    private Func<DpiMousePosition, MouseButtonEventArgs, bool>? _customMouseDownHandler;

    public Func<DpiMousePosition, MouseButtonEventArgs, bool>? CustomMouseDownHandler
    {
        get => _customMouseDownHandler;
        set => _customMouseDownHandler = value;
    }

    /// <summary>
    /// Returns whether it decides the cursor and which cursor to use; TryGetCursorOverride uses the
    /// cursor only when the flag is true.
    /// </summary>
    private Func<DpiMousePosition, (bool IsHandled, Cursor Cursor)>? _watchlistCursorProvider;

    public Func<DpiMousePosition, (bool IsHandled, Cursor Cursor)>? WatchlistCursorProvider
    {
        get => _watchlistCursorProvider;
        set => _watchlistCursorProvider = value;
    }

    private int? _groupPickerPinnedRowIndex;

    public int? GroupPickerPinnedRowIndex
    {
        get => _groupPickerPinnedRowIndex;
        set => SetProperty(ref _groupPickerPinnedRowIndex, value);
    }

    private bool _isSortByFlagActive;

    public bool IsSortByFlagActive
    {
        get => _isSortByFlagActive;
        set => SetProperty(ref _isSortByFlagActive, value);
    }

    private bool _isFlagHeaderHovered;

    public bool IsFlagHeaderHovered
    {
        get => _isFlagHeaderHovered;
        set => SetProperty(ref _isFlagHeaderHovered, value);
    }

    /// <summary>
    /// Font size is taken from the watchlist configuration on every read.
    /// </summary>
    public override int FontSize => GenericConfiguration.FontSize;

    public override bool TryHandleCustomMouseDown(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
    {
        // A null handler yields null, which is not equal to true, so an empty slot returns false.
        return CustomMouseDownHandler?.Invoke(dpiMousePosition, e) == true;
    }

    public override bool TryGetCursorOverride(DpiMousePosition dpiMousePosition, out Cursor? cursor)
    {
        if (WatchlistCursorProvider is { } provider)
        {
            var (isHandled, providedCursor) = provider(dpiMousePosition);

            if (isHandled)
            {
                cursor = providedCursor;

                return true;
            }
        }

        // An empty provider, or one that declines, gives a null cursor and false.
        cursor = null;

        return false;
    }

    /// <summary>
    /// Actions not listed are ignored, and an empty delegate slot makes its action a no-op.
    /// </summary>
    public override void ApplyAction(HotkeyAction action)
    {
        switch (action)
        {
            case HotkeyAction.LinkPairPrevTimeframe:

                SetCurrencyPairToLink?.Invoke(true);

                break;
            case HotkeyAction.WatchlistSetCurrencyPairToLink:
            case HotkeyAction.LinkPairSameTimeframe:
            case HotkeyAction.LinkPairNextTimeframe:

                SetCurrencyPairToLink?.Invoke(false);

                break;
            // ToggleSymbolSearch toggles symbol search in this control.
            case HotkeyAction.ToggleSymbolSearch:

                ToggleSymbolSearch?.Invoke();

                break;
        }
    }
}
