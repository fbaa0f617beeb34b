/*
 * Hosts the order book settings screen. It owns a preset child view model and a generic child view
 * model, and shows one of them as ActiveViewModel according to the selected configuration area,
 * which the base class tracks from the order book area list. Both children are built in the
 * constructor, and the first selection is applied only after they exist. Dispose releases both
 * children before the base.
 */
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration;
using JalbeDex.Presentation.ViewModels.Configuration.Application;
using JalbeDex.Presentation.ViewModels.Configuration.Base;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.Presentation.ViewModels.OrderBook;


namespace JalbeDex.Presentation.ViewModels.Configuration.OrderBook
{
    public sealed class OrderBookConfigurationViewModel : BaseConfigurationViewModel
    {
        private readonly OrderBookPresetConfigurationViewModel _orderBookPresetConfigurationViewModel;
        private readonly OrderBookGenericConfigurationViewModel _orderBookGenericConfigurationViewModel;

        /// <summary>
        /// Maps the area type to the matching child. A null area, or any type other than the two
        /// order book ones, leaves no view model active.
        /// </summary>
        protected override void ChangeActiveViewModel(ConfigurationAreaModel? area)
        {
            ActiveViewModel = area?.Type switch
            {
                ConfigurationAreaType.OrderBookPreset => _orderBookPresetConfigurationViewModel,
                ConfigurationAreaType.OrderBookGeneric => _orderBookGenericConfigurationViewModel,
                _ => null
            };
        }
        public OrderBookConfigurationViewModel(
            ILogger<OrderBookConfigurationViewModel> logger,
            AppConfiguration appConfiguration, 
            OrderBookViewModel orderBookViewModel,
            IHandlingNotificationManager notificationManager
            ) : base(appConfiguration, ConfigurationAreasMapper.OrderBookConfigurationAreas)
        {
            _logger = logger;
            // Unlike the generic child, the preset child is given this parent and the live order
            // book view model.
            _orderBookPresetConfigurationViewModel = new OrderBookPresetConfigurationViewModel(appConfiguration, this, orderBookViewModel, notificationManager);
            _orderBookGenericConfigurationViewModel = new OrderBookGenericConfigurationViewModel(appConfiguration, notificationManager);
            // This runs after both fields are set, so the initially selected area resolves to a
            // real child instead of null.
            ChangeActiveViewModel(SelectedConfigurationAreaModel);
        }
        public override void Dispose()
        {
            // Both children are created and owned here, so they are disposed here before the base
            // cleanup runs.
            _orderBookGenericConfigurationViewModel.Dispose();
            _orderBookPresetConfigurationViewModel.Dispose();
            base.Dispose();
        }
    }
}
