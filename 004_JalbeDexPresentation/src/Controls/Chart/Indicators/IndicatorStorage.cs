/*
 * Creates the fixed set of chart indicators once and hands them out as a single list. The
 * constructor passes each indicator the services it needs. The same configuration object goes to
 * all of them, and the optional funding and open-interest services are forwarded even when null.
 */
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.DataAccessLayer.Factories;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Indicators;

namespace JalbeDex.Presentation.Controls.Chart.Indicators
{
    public sealed class IndicatorStorage
    {
        private readonly List<AbstractIndicator> _indicators;

        public IndicatorStorage(BinanceBTCUSDTCorrelationService correlationService, AppConfiguration localConfigurationModel, IHeatmapServiceFactory heatmapFactory, IPaywall paywall, IFundingService fundingService = null, IOpenInterestService openInterestService = null)
        {
            // List order follows the order written here, so code walking Indicators sees the
            // horizontal volume profile first.
            _indicators = new List<AbstractIndicator>()
            {
                new HorizontalVolume(localConfigurationModel),
                new NatrIndicator(correlationService, localConfigurationModel, fundingService),
                new AutoLevels(localConfigurationModel, null),
                new AutoTrends(localConfigurationModel),
                new Heatmap(localConfigurationModel, heatmapFactory, paywall),
                new RsiIndicator(localConfigurationModel),
                new StochasticIndicator(localConfigurationModel),
                new OpenInterestIndicator(openInterestService, localConfigurationModel),
                new OpenInterestHistogramIndicator(openInterestService, localConfigurationModel)
            };
        }

        public List<AbstractIndicator> Indicators => _indicators;
    }
}
