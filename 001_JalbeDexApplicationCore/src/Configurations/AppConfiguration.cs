/*
 * Builds and holds one instance of each application configuration area and hands them out through
 * read-only properties. The themes configuration, the sound manager and the paywall coordinator
 * come in from the caller. The two preset and model areas are built in the constructor on top of
 * the generic order book and watchlist areas. Most other areas are created by field initializers.
 * Once every field is set, the constructor calls InitConfigurationAreaChanged on each area in a
 * fixed sequence. GetExchangeInfoSavable gives callers the areas that take part in exchange info
 * handling, which at present is just the screener configuration.
 */
namespace JalbeDex.ApplicationCore.Configurations;

using Configurations.Appearance;
using Configurations.Cerberus;
using Configurations.Chart;
using Configurations.ChartTradingPanel;
using Configurations.Credentials;
using Configurations.Drawings;
using Configurations.ExchangeAvailability;
using Configurations.Font;
using Configurations.Hotkeys;
using Configurations.Language;
using Configurations.McpLocal;
using Configurations.OrderBook;
using Configurations.OverlayClocks;
using Configurations.Screener;
using Configurations.Themes;
using Configurations.TimeZone;
using Configurations.Watchlist;
using Configurations.Workspace;
using Helpers;
using Primitives.Interfaces.Save;
using Primitives.Interfaces.SystemServices;
using System.Windows;

/// <summary>
/// Represents the application configuration, including settings for appearance, hotkeys, drawing data, and various other
/// aspects of the application's behavior.
/// </summary>
/// <remarks>AppConfiguration aggregates multiple configuration components, providing access to their underlying
/// data and associated configuration areas. The class coordinates initialization of all configuration areas and
/// offers a utility method for exchange info management. Thread safety is not guaranteed; if used in
/// multi-threaded scenarios, external synchronization may be required.</remarks>
public class AppConfiguration
{
    public AppConfiguration(
        ThemesConfiguration themesConfiguration,
        ISoundManager soundManager,
        CreatePaywallAccessCoordinator createPaywallAccessCoordinator)
    {
        // These two references are supplied by the caller rather than created here, so whatever
        // object the caller passed is the one every consumer of this class sees.
        _themesConfiguration = themesConfiguration;
        _soundManager = soundManager;

        // Field initializers run before the constructor body, so OrderBookGenericConfiguration
        // already returns a constructed object here. The presets area is built on that instance
        // rather than on one of its own.
        _orderBookPresetsConfiguration = new OrderBookPresetsConfiguration(OrderBookGenericConfiguration);
        // Same pattern as the order book presets: the models area receives the already initialized
        // WatchlistGenericConfiguration plus the paywall coordinator passed into this constructor.
        _watchlistModelsConfiguration = new WatchlistModelsConfiguration(
            WatchlistGenericConfiguration,
            createPaywallAccessCoordinator);

        // Every one of the 23 areas exposed below gets exactly one call. The calls must stay after
        // the assignments above, because the injected fields and the two composed fields are null
        // until then. The presets and models areas are initialized before the generic areas they
        // were built from, since the calls at 57 and 65 come later; keep that in mind when
        // reordering.
        AppearanceGenericConfiguration.InitConfigurationAreaChanged();
        LanguageConfiguration.InitConfigurationAreaChanged();
        HotKeysConfiguration.InitConfigurationAreaChanged();
        OrderBookPresetsConfiguration.InitConfigurationAreaChanged();
        WatchlistModelsConfiguration.InitConfigurationAreaChanged();
        ThemesConfiguration.InitConfigurationAreaChanged();
        DrawingDataConfiguration.InitConfigurationAreaChanged();
        OrderBookGenericConfiguration.InitConfigurationAreaChanged();
        ScreenerGenericConfiguration.InitConfigurationAreaChanged();
        ChartGenericConfiguration.InitConfigurationAreaChanged();
        CredentialsConfiguration.InitConfigurationAreaChanged();
        AvailabilityConfiguration.InitConfigurationAreaChanged();
        SoundManager.InitConfigurationAreaChanged();
        CerberusGenericConfiguration.InitConfigurationAreaChanged();
        TimeConfiguration.InitConfigurationAreaChanged();
        WatchlistGenericConfiguration.InitConfigurationAreaChanged();
        FontFamilyConfiguration.InitConfigurationAreaChanged();
        WorkspaceGenericConfiguration.InitConfigurationAreaChanged();
        OverlayClocksConfiguration.InitConfigurationAreaChanged();
        McpLocalConfiguration.InitConfigurationAreaChanged();
        ChartHeatmapPairFiltersConfiguration.InitConfigurationAreaChanged();
        ChartTradingPanelGenericConfiguration.InitConfigurationAreaChanged();
        ChartTradingPanelThemeConfiguration.InitConfigurationAreaChanged();
    }

    #region ApplicationData

    /// <summary>
    /// Fields with new() are created before the constructor body runs. The four without an
    /// initializer are assigned in the constructor: the presets, models and themes areas and the
    /// sound manager. All fields are readonly, so each property below returns the same object for
    /// the life of this AppConfiguration; changes happen through those objects, not by replacing
    /// them.
    /// </summary>
    private readonly TimeConfiguration _timeConfiguration = new();
    private readonly LanguageConfiguration _languageConfiguration = new();
    private readonly HotKeysConfiguration _hotKeysConfiguration = new();
    private readonly OrderBookPresetsConfiguration _orderBookPresetsConfiguration;
    private readonly WatchlistModelsConfiguration _watchlistModelsConfiguration;
    private readonly ThemesConfiguration _themesConfiguration;
    private readonly DrawingDataConfiguration _drawingDataConfiguration = new();
    private readonly OrderBookGenericConfiguration _orderBookGenericConfiguration = new();
    private readonly ScreenerGenericConfiguration _screenerGenericConfiguration = new();
    private readonly ChartGenericConfiguration _chartGenericConfiguration = new();
    private readonly CredentialsConfiguration _credentialsConfiguration = new();
    private readonly AvailabilityConfiguration _availabilityConfiguration = new();
    private readonly CerberusGenericConfiguration _cerberusGenericConfiguration = new();
    private readonly ISoundManager _soundManager;
    private readonly FontFamilyConfiguration _fontFamilyConfiguration = new();
    private readonly AppearanceGenericConfiguration _appearanceGenericConfiguration = new();
    private readonly WatchlistGenericConfiguration _watchlistGenericConfiguration = new();
    private readonly WorkspaceGenericConfiguration _workspaceGenericConfiguration = new();
    private readonly OverlayClocksConfiguration _overlayClocksConfiguration = new();
    private readonly McpLocalConfiguration _mcpLocalConfiguration = new();
    private readonly ChartHeatmapPairFiltersConfiguration _chartHeatmapPairFiltersConfiguration = new();
    private readonly ChartTradingPanelGenericConfiguration _chartTradingPanelGenericConfiguration = new();
    private readonly ChartTradingPanelThemeConfiguration _chartTradingPanelThemeConfiguration = new();

    #region Save

    /// <summary>
    /// Unlike the configuration areas, this value is settable from outside and starts as an empty
    /// string. Nothing in this class reads or writes it.
    /// </summary>
    public string ApplicationVersion { get; set; } = string.Empty;

    #endregion Save

    #region Components of configuration

    /// <summary>
    /// Each property here is a plain getter over the matching readonly field, with no lazy creation
    /// or null checks. The objects are fully created and initialized once the constructor finishes.
    /// </summary>
    public TimeConfiguration TimeConfiguration
    {
        get
        {
            return _timeConfiguration;
        }
    }

    public LanguageConfiguration LanguageConfiguration
    {
        get
        {
            return _languageConfiguration;
        }
    }

    public HotKeysConfiguration HotKeysConfiguration
    {
        get
        {
            return _hotKeysConfiguration;
        }
    }

    public OrderBookPresetsConfiguration OrderBookPresetsConfiguration
    {
        get
        {
            return _orderBookPresetsConfiguration;
        }
    }

    public WatchlistModelsConfiguration WatchlistModelsConfiguration
    {
        get
        {
            return _watchlistModelsConfiguration;
        }
    }

    public ThemesConfiguration ThemesConfiguration
    {
        get
        {
            return _themesConfiguration;
        }
    }

    public DrawingDataConfiguration DrawingDataConfiguration
    {
        get
        {
            return _drawingDataConfiguration;
        }
    }

    public OrderBookGenericConfiguration OrderBookGenericConfiguration
    {
        get
        {
            return _orderBookGenericConfiguration;
        }
    }

    public ScreenerGenericConfiguration ScreenerGenericConfiguration
    {
        get
        {
            return _screenerGenericConfiguration;
        }
    }

    public ChartGenericConfiguration ChartGenericConfiguration
    {
        get
        {
            return _chartGenericConfiguration;
        }
    }

    public CredentialsConfiguration CredentialsConfiguration
    {
        get
        {
            return _credentialsConfiguration;
        }
    }

    public AvailabilityConfiguration AvailabilityConfiguration
    {
        get
        {
            return _availabilityConfiguration;
        }
    }

    public CerberusGenericConfiguration CerberusGenericConfiguration
    {
        get
        {
            return _cerberusGenericConfiguration;
        }
    }

    /// <summary>
    /// The sound manager is typed as an interface rather than a configuration class, yet it is
    /// treated as a configuration area: the constructor calls its InitConfigurationAreaChanged
    /// along with the others.
    /// </summary>
    public ISoundManager SoundManager
    {
        get
        {
            return _soundManager;
        }
    }

    public FontFamilyConfiguration FontFamilyConfiguration
    {
        get
        {
            return _fontFamilyConfiguration;
        }
    }

    public AppearanceGenericConfiguration AppearanceGenericConfiguration
    {
        get
        {
            return _appearanceGenericConfiguration;
        }
    }

    public WatchlistGenericConfiguration WatchlistGenericConfiguration
    {
        get
        {
            return _watchlistGenericConfiguration;
        }
    }

    public WorkspaceGenericConfiguration WorkspaceGenericConfiguration
    {
        get
        {
            return _workspaceGenericConfiguration;
        }
    }

    public OverlayClocksConfiguration OverlayClocksConfiguration
    {
        get
        {
            return _overlayClocksConfiguration;
        }
    }

    /// <summary>
    /// These expression-bodied getters behave exactly like the block getters above and return the
    /// field set at construction.
    /// </summary>
    public McpLocalConfiguration McpLocalConfiguration => _mcpLocalConfiguration;

    /// <summary>Persisted heatmap quote, exchange, and symbol filters for this install.</summary>
    public ChartHeatmapPairFiltersConfiguration ChartHeatmapPairFiltersConfiguration => _chartHeatmapPairFiltersConfiguration;

    /// <summary>Shared Chart trading panel Additional tab data.</summary>
    public ChartTradingPanelGenericConfiguration ChartTradingPanelGenericConfiguration => _chartTradingPanelGenericConfiguration;

    /// <summary>Chart trading panel layout colors per theme.</summary>
    public ChartTradingPanelThemeConfiguration ChartTradingPanelThemeConfiguration => _chartTradingPanelThemeConfiguration;

    #endregion Components of configuration

    /// <summary>
    /// A new list is built on every call, so callers may add to or remove from it without affecting
    /// this class or later calls. It currently holds one element, the screener configuration. Any
    /// other area that should take part in exchange info handling has to be added to this
    /// collection expression and must implement IExchangeInfoSavable to compile.
    /// </summary>
    public List<IExchangeInfoSavable> GetExchangeInfoSavable()
    {
        return
        [
            ScreenerGenericConfiguration,
        ];
    }

    #endregion ApplicationData
}
