/*
 * Holds the chart trading panel's default order settings as bindable properties and maps them to
 * and from a list of typed options. Every setter goes through SetProperty. After
 * InitConfigurationAreaChanged, each PropertyChanged is forwarded as ConfigurationAreaChanged for
 * this area. Load and Reset assign through the same setters, so their values are clamped in the
 * same way and also reach that event once it is wired.
 */
namespace JalbeDex.ApplicationCore.Configurations.ChartTradingPanel
{
    using System.ComponentModel;
    using Primitives.DataTransferObjects;
    using Primitives.Enums.Configuration;
    using Primitives.Enums.Trade;
    using Primitives.Interfaces.Save;
    using JalbeDex.ApplicationCore.Utilities;
    using JalbeDex.ApplicationCore.Utilities.Mappings;

    public class ChartTradingPanelGenericConfiguration : NotifyPropertyChangedBase, IChartTradingPanelGenericConfigurationSavable
    {
        /// <summary>
        /// The field initializers here are the defaults. Reset copies them from a fresh instance,
        /// and Load passes the same values as its fallbacks.
        /// </summary>
        private int defaultOrderType = 0;
        private bool defaultConditionalIsLimit = true;
        private TradingUnitType defaultUnitType = TradingUnitType.Usdt;
        private bool defaultTpSlEnabled = false;
        private bool defaultReduceOnly = false;
        private bool defaultInSpread = false;
        private int defaultLeverage = 1;
        private bool isPanelOpenByDefault = false;

        public int DefaultOrderType
        {
            get => this.defaultOrderType;

            // Limited to 0..2. For example, 5 is stored as 2 and -1 as 0.
            set => this.SetProperty(ref this.defaultOrderType, Math.Clamp(value, 0, 2));
        }

        public bool DefaultConditionalIsLimit
        {
            get => this.defaultConditionalIsLimit;

            set => this.SetProperty(ref this.defaultConditionalIsLimit, value);
        }

        public TradingUnitType DefaultUnitType
        {
            get => this.defaultUnitType;

            set => this.SetProperty(ref this.defaultUnitType, value);
        }

        public bool DefaultTpSlEnabled
        {
            get => this.defaultTpSlEnabled;

            set => this.SetProperty(ref this.defaultTpSlEnabled, value);
        }

        public bool DefaultReduceOnly
        {
            get => this.defaultReduceOnly;

            set => this.SetProperty(ref this.defaultReduceOnly, value);
        }

        public bool DefaultInSpread
        {
            get => this.defaultInSpread;

            set => this.SetProperty(ref this.defaultInSpread, value);
        }

        public int DefaultLeverage
        {
            get => this.defaultLeverage;

            // Limited to 1..50. For example, 0 becomes 1 and 100 becomes 50.
            set => this.SetProperty(ref this.defaultLeverage, Math.Clamp(value, 1, 50));
        }

        public bool IsPanelOpenByDefault
        {
            get => this.isPanelOpenByDefault;

            set => this.SetProperty(ref this.isPanelOpenByDefault, value);
        }

        public SavableConfigurationType ConfigurationAreaType => SavableConfigurationType.ChartTradingPanelGeneric;

        public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;

        public void InitConfigurationAreaChanged()
        {
            // Removing the handler before adding it keeps repeated calls from subscribing twice,
            // which would raise ConfigurationAreaChanged twice per change.
            this.PropertyChanged -= this.ChartTradingPanelGenericConfiguration_PropertyChanged;
            this.PropertyChanged += this.ChartTradingPanelGenericConfiguration_PropertyChanged;
        }

        /// <summary>
        /// Any property name triggers this, so every setter that raises PropertyChanged marks the
        /// whole area as changed.
        /// </summary>
        private void ChartTradingPanelGenericConfiguration_PropertyChanged(object? sender, PropertyChangedEventArgs e) => this.ConfigurationAreaChanged?.Invoke(this, this.ConfigurationAreaType);

        public void Load(ChartTradingPanelGenericConfigurationDTO dto)
        {
            // A null dto or null option list returns early and keeps the current values rather
            // than resetting them.
            if (dto?.ChartTradingPanelGenericOptions is null)
            {
                return;
            }

            // Converts the option list into a dictionary that GetTypedValue reads by OptionType.
            // Each call below passes that property's field-initializer value as its first
            // argument.
            var optionsDict = ConfigurationOptionsMapper.OptionsToDictionary(dto.ChartTradingPanelGenericOptions);

            // Assigned through the setter, so a stored value outside 0..2 is clamped on load.
            this.DefaultOrderType = ConfigurationOptionsMapper.GetTypedValue<int>(0, OptionType.ChartTradingPanelDefaultOrderType, optionsDict);
            this.DefaultConditionalIsLimit = ConfigurationOptionsMapper.GetTypedValue(true, OptionType.ChartTradingPanelDefaultConditionalIsLimit, optionsDict);
            this.DefaultUnitType = ConfigurationOptionsMapper.GetTypedValue(TradingUnitType.Usdt, OptionType.ChartTradingPanelDefaultUnitType, optionsDict);
            this.DefaultTpSlEnabled = ConfigurationOptionsMapper.GetTypedValue(false, OptionType.ChartTradingPanelDefaultTpSlEnabled, optionsDict);
            this.DefaultReduceOnly = ConfigurationOptionsMapper.GetTypedValue(false, OptionType.ChartTradingPanelDefaultReduceOnly, optionsDict);
            this.DefaultInSpread = ConfigurationOptionsMapper.GetTypedValue(false, OptionType.ChartTradingPanelDefaultInSpread, optionsDict);
            // Also clamped by the setter, so a saved leverage of 0 loads as 1.
            this.DefaultLeverage = ConfigurationOptionsMapper.GetTypedValue(1, OptionType.ChartTradingPanelDefaultLeverage, optionsDict);
            this.IsPanelOpenByDefault = ConfigurationOptionsMapper.GetTypedValue(false, OptionType.ChartTradingPanelIsPanelOpenByDefault, optionsDict);
        }

        public ChartTradingPanelGenericConfigurationDTO Save()
        {
            var dto = new ChartTradingPanelGenericConfigurationDTO();

            // Writes one option per property, eight in all, from the current values.
            dto.ChartTradingPanelGenericOptions =
            [
                ConfigurationOptionsMapper.CreateOption(this.DefaultOrderType, OptionType.ChartTradingPanelDefaultOrderType),
                ConfigurationOptionsMapper.CreateOption(this.DefaultConditionalIsLimit, OptionType.ChartTradingPanelDefaultConditionalIsLimit),
                ConfigurationOptionsMapper.CreateOption(this.DefaultUnitType, OptionType.ChartTradingPanelDefaultUnitType),
                ConfigurationOptionsMapper.CreateOption(this.DefaultTpSlEnabled, OptionType.ChartTradingPanelDefaultTpSlEnabled),
                ConfigurationOptionsMapper.CreateOption(this.DefaultReduceOnly, OptionType.ChartTradingPanelDefaultReduceOnly),
                ConfigurationOptionsMapper.CreateOption(this.DefaultInSpread, OptionType.ChartTradingPanelDefaultInSpread),
                ConfigurationOptionsMapper.CreateOption(this.DefaultLeverage, OptionType.ChartTradingPanelDefaultLeverage),
                ConfigurationOptionsMapper.CreateOption(this.IsPanelOpenByDefault, OptionType.ChartTradingPanelIsPanelOpenByDefault),
            ];

            return dto;
        }

        public void Reset()
        {
            // A fresh instance supplies the defaults from its field initializers. Creating it
            // subscribes no handlers.
            var defaults = new ChartTradingPanelGenericConfiguration();

            // Assigning through the setters rather than the fields means that, once
            // InitConfigurationAreaChanged has been called, any PropertyChanged from Reset also
            // reaches ConfigurationAreaChanged.
            this.DefaultOrderType = defaults.DefaultOrderType;
            this.DefaultConditionalIsLimit = defaults.DefaultConditionalIsLimit;
            this.DefaultUnitType = defaults.DefaultUnitType;
            this.DefaultTpSlEnabled = defaults.DefaultTpSlEnabled;
            this.DefaultReduceOnly = defaults.DefaultReduceOnly;
            this.DefaultInSpread = defaults.DefaultInSpread;
            this.DefaultLeverage = defaults.DefaultLeverage;
            this.IsPanelOpenByDefault = defaults.IsPanelOpenByDefault;
        }
    }
}
