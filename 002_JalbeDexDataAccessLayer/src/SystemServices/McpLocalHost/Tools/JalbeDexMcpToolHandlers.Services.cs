using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.DataAccessLayer.Factories;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Watchlist;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

/// <summary>
/// The services the tool pieces read, taken from the application's own singletons (McpLocalServerHost registers them
/// in its host). The pieces name the same service under several names; each name is pointed at that service.
/// </summary>
public sealed partial class JalbeDexMcpToolHandlers
{
    // Instruments / exchange info.
    private readonly ExchangeInfoService _coinListService;
    private readonly ExchangeInfoService _tradingServices;
    private readonly ExchangeInfoService instrumentCatalogService;

    // Live prices.
    private readonly PriceUpdater _priceSubscriptionService;
    private readonly PriceUpdater _coinsManager;
    private readonly PriceUpdater _priceUpdater;

    // Markets held open for MCP reads on top of the watchlist's own.
    private readonly WatchlistFiltersService _dataSubscriptionService;

    // Funding.
    private readonly IFundingService _fundingSubscribe;
    private readonly IFundingService _fundingService;

    // Order books, charts, heatmap, open interest.
    private readonly OrderBookFactory _localBook;
    private readonly IExchangeChartServiceFactory _exchangeChartServiceFactory;
    private readonly IExchangeChartServiceFactory _chartCandles;
    private readonly IHeatmapServiceFactory _heatmapServiceFactory;
    private readonly IOpenInterestService _openInterestService;

    // Auto levels.
    private readonly AutoLevelsService _autoLevelsService;
    private readonly AutoLevelsService _brainSnapshotService;
    private readonly AutoLevelsCalculator _brainService;
    private readonly AutoLevelsAnalysisService _analysisService;

    // Screener and settings.
    private readonly ScreenerService screenerClient;
    private readonly AppConfiguration applicationSettingsService;
    private readonly AppConfigurationManager screenerConfigurationService;

    private readonly ILogger<JalbeDexMcpToolHandlers> _logger;

    public JalbeDexMcpToolHandlers(
        ExchangeInfoService exchangeInfoService,
        PriceUpdater priceUpdater,
        WatchlistFiltersService watchlistFiltersService,
        IFundingService fundingService,
        OrderBookFactory orderBookFactory,
        IExchangeChartServiceFactory exchangeChartServiceFactory,
        IHeatmapServiceFactory heatmapServiceFactory,
        IOpenInterestService openInterestService,
        AutoLevelsService autoLevelsService,
        AutoLevelsCalculator autoLevelsCalculator,
        ScreenerService screenerService,
        AppConfiguration appConfiguration,
        AppConfigurationManager appConfigurationManager,
        ILogger<JalbeDexMcpToolHandlers> logger)
    {
        _coinListService = exchangeInfoService;
        _tradingServices = exchangeInfoService;
        instrumentCatalogService = exchangeInfoService;
        _priceSubscriptionService = priceUpdater;
        _coinsManager = priceUpdater;
        _priceUpdater = priceUpdater;
        _dataSubscriptionService = watchlistFiltersService;
        _fundingSubscribe = fundingService;
        _fundingService = fundingService;
        _localBook = orderBookFactory;
        _exchangeChartServiceFactory = exchangeChartServiceFactory;
        _chartCandles = exchangeChartServiceFactory;
        _heatmapServiceFactory = heatmapServiceFactory;
        _openInterestService = openInterestService;
        _autoLevelsService = autoLevelsService;
        _brainSnapshotService = autoLevelsService;
        _brainService = autoLevelsCalculator;
        _analysisService = new AutoLevelsAnalysisService(exchangeChartServiceFactory, autoLevelsCalculator);
        screenerClient = screenerService;
        applicationSettingsService = appConfiguration;
        screenerConfigurationService = appConfigurationManager;
        _logger = logger;
    }

    /// <summary>
    /// Turns the screener market on in the settings; false when the screener does not serve the exchange or has no
    /// configuration for the market. The caller pushes the settings to the server.
    /// </summary>
    private bool EnableScreenerMarket(CommonExchangeType exchange, MarketType marketType)
    {
        if (!ExchangeUtils.JalbeDexScreenerSupportedExchanges.Contains(exchange))
            return false;
        ScreenerMarketConfiguration? scope =
            applicationSettingsService.ScreenerGenericConfiguration.GetMarketConfiguration(exchange, marketType);
        if (scope is null)
            return false;
        scope.IsEnabled = true;
        return true;
    }
}
