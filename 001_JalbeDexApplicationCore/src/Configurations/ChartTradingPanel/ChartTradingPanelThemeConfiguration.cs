/*
 * Holds twelve color settings for the chart trading panel as strings, each starting from a
 * constant in the nested Defaults class. Setters pass that property's default to SetProperty in
 * place of null. Load reads values from a ChartTradingPanelThemeConfigurationDTO option list by
 * OptionType, Save writes all twelve back in the same keyed form, and Reset assigns each default
 * again. After InitConfigurationAreaChanged attaches the handler, any property change is forwarded
 * as ConfigurationAreaChanged carrying SavableConfigurationType.ChartTradingPanelTheme, and Load
 * and Reset leave it attached while they assign.
 */
using System.ComponentModel;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Configurations.ChartTradingPanel;

    /// <summary>
    /// SetProperty and PropertyChanged come from NotifyPropertyChangedBase; every setter below
    /// stores through SetProperty, and PropertyChanged is what the forwarding handler listens to.
    /// </summary>
    public class ChartTradingPanelThemeConfiguration : NotifyPropertyChangedBase, IChartTradingPanelThemeConfigurationSavable
    {
        /// <summary>
        /// Buy button background.
        /// </summary>
        public string BuyButtonBackground
        {
            get => field;
            // Assigning null, for example from a Load result, stores Defaults.BuyButtonBackground
            // instead; all twelve setters follow this pattern with their own constant.
            set => SetProperty(ref field, value ?? Defaults.BuyButtonBackground);
        } = Defaults.BuyButtonBackground;

        /// <summary>
        /// Sell button background.
        /// </summary>
        public string SellButtonBackground
        {
            get => field;
            set => SetProperty(ref field, value ?? Defaults.SellButtonBackground);
        } = Defaults.SellButtonBackground;

        /// <summary>
        /// Buy/sell button foreground.
        /// </summary>
        public string ButtonForeground
        {
            get => field;
            set => SetProperty(ref field, value ?? Defaults.ButtonForeground);
        } = Defaults.ButtonForeground;

        /// <summary>
        /// Panel background.
        /// </summary>
        public string PanelBackground
        {
            get => field;
            set => SetProperty(ref field, value ?? Defaults.PanelBackground);
        } = Defaults.PanelBackground;

        /// <summary>
        /// Panel border.
        /// </summary>
        public string PanelBorder
        {
            get => field;
            set => SetProperty(ref field, value ?? Defaults.PanelBorder);
        } = Defaults.PanelBorder;

        /// <summary>
        /// Available value text color.
        /// </summary>
        public string AvailableValueColor
        {
            get => field;
            set => SetProperty(ref field, value ?? Defaults.AvailableValueColor);
        } = Defaults.AvailableValueColor;

        /// <summary>
        /// Total value text color.
        /// </summary>
        public string TotalValueColor
        {
            get => field;
            set => SetProperty(ref field, value ?? Defaults.TotalValueColor);
        } = Defaults.TotalValueColor;

        /// <summary>
        /// Leverage button background.
        /// </summary>
        public string LeverageButtonBackground
        {
            get => field;
            set => SetProperty(ref field, value ?? Defaults.LeverageButtonBackground);
        } = Defaults.LeverageButtonBackground;

        /// <summary>
        /// Leverage button text.
        /// </summary>
        public string LeverageButtonText
        {
            get => field;
            set => SetProperty(ref field, value ?? Defaults.LeverageButtonText);
        } = Defaults.LeverageButtonText;

        /// <summary>
        /// Leverage button border.
        /// </summary>
        public string LeverageButtonBorder
        {
            get => field;
            set => SetProperty(ref field, value ?? Defaults.LeverageButtonBorder);
        } = Defaults.LeverageButtonBorder;

        /// <summary>
        /// In-spread (ask–bid) block background.
        /// </summary>
        public string InSpreadBackground
        {
            get => field;
            set => SetProperty(ref field, value ?? Defaults.InSpreadBackground);
        } = Defaults.InSpreadBackground;

        /// <summary>
        /// In-spread total value text.
        /// </summary>
        public string InSpreadText
        {
            get => field;
            set => SetProperty(ref field, value ?? Defaults.InSpreadText);
        } = Defaults.InSpreadText;
        /// <summary>
        /// Sent as the second argument of each ConfigurationAreaChanged raised here, so listeners
        /// can tell this area from other savable areas.
        /// </summary>
        public SavableConfigurationType ConfigurationAreaType => SavableConfigurationType.ChartTradingPanelTheme;

        public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;
        /// <summary>
        /// Remove-then-add means calling this twice still leaves one subscription of the handler,
        /// because removing an absent handler has no effect.
        /// </summary>
        public void InitConfigurationAreaChanged()
        {
            PropertyChanged -= ConfigurationAreaChangedHandler!;
            PropertyChanged += ConfigurationAreaChangedHandler!;
        }
        /// <summary>
        /// Whatever property name the event carries, each PropertyChanged becomes one
        /// ConfigurationAreaChanged for this area.
        /// </summary>
        private void ConfigurationAreaChangedHandler(object? sender, PropertyChangedEventArgs e) => ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);

        /// <summary>
        /// This method does not detach the forwarding handler, so when it is attached, any of the
        /// twelve assignments below can raise its own ConfigurationAreaChanged.
        /// </summary>
        public void Load(ChartTradingPanelThemeConfigurationDTO dto)
        {
            // A null dto or null option list returns before any assignment, leaving all twelve
            // values as they were.
            if (dto?.ChartTradingPanelThemeOptions is null)
                return;

            var dict = ConfigurationOptionsMapper.OptionsToDictionary(dto.ChartTradingPanelThemeOptions);

            // The fallback given to GetTypedValue is the Defaults constant rather than the current
            // value, and the result goes through the setter, so a null result is also replaced by
            // the default.
            BuyButtonBackground = ConfigurationOptionsMapper.GetTypedValue<string>(Defaults.BuyButtonBackground, OptionType.ChartTradingPanelThemeBuyButtonBackground, dict);
            SellButtonBackground = ConfigurationOptionsMapper.GetTypedValue<string>(Defaults.SellButtonBackground, OptionType.ChartTradingPanelThemeSellButtonBackground, dict);
            ButtonForeground = ConfigurationOptionsMapper.GetTypedValue<string>(Defaults.ButtonForeground, OptionType.ChartTradingPanelThemeButtonForeground, dict);
            PanelBackground = ConfigurationOptionsMapper.GetTypedValue<string>(Defaults.PanelBackground, OptionType.ChartTradingPanelThemePanelBackground, dict);
            PanelBorder = ConfigurationOptionsMapper.GetTypedValue<string>(Defaults.PanelBorder, OptionType.ChartTradingPanelThemePanelBorder, dict);
            AvailableValueColor = ConfigurationOptionsMapper.GetTypedValue<string>(Defaults.AvailableValueColor, OptionType.ChartTradingPanelThemeAvailableValueColor, dict);
            TotalValueColor = ConfigurationOptionsMapper.GetTypedValue<string>(Defaults.TotalValueColor, OptionType.ChartTradingPanelThemeTotalValueColor, dict);
            LeverageButtonBackground = ConfigurationOptionsMapper.GetTypedValue<string>(Defaults.LeverageButtonBackground, OptionType.ChartTradingPanelThemeLeverageButtonBackground, dict);
            LeverageButtonText = ConfigurationOptionsMapper.GetTypedValue<string>(Defaults.LeverageButtonText, OptionType.ChartTradingPanelThemeLeverageButtonText, dict);
            LeverageButtonBorder = ConfigurationOptionsMapper.GetTypedValue<string>(Defaults.LeverageButtonBorder, OptionType.ChartTradingPanelThemeLeverageButtonBorder, dict);
            InSpreadBackground = ConfigurationOptionsMapper.GetTypedValue<string>(Defaults.InSpreadBackground, OptionType.ChartTradingPanelThemeInSpreadBackground, dict);
            InSpreadText = ConfigurationOptionsMapper.GetTypedValue<string>(Defaults.InSpreadText, OptionType.ChartTradingPanelThemeInSpreadText, dict);
        }

        /// <summary>
        /// Builds a new option list with twelve entries, one per property, each tagged with the
        /// OptionType that Load uses to find it, in the same order as the properties above.
        /// </summary>
        public ChartTradingPanelThemeConfigurationDTO Save()
        {
            return new ChartTradingPanelThemeConfigurationDTO
            {
                ChartTradingPanelThemeOptions =
                [
                    ConfigurationOptionsMapper.CreateOption(BuyButtonBackground, OptionType.ChartTradingPanelThemeBuyButtonBackground),
                    ConfigurationOptionsMapper.CreateOption(SellButtonBackground, OptionType.ChartTradingPanelThemeSellButtonBackground),
                    ConfigurationOptionsMapper.CreateOption(ButtonForeground, OptionType.ChartTradingPanelThemeButtonForeground),
                    ConfigurationOptionsMapper.CreateOption(PanelBackground, OptionType.ChartTradingPanelThemePanelBackground),
                    ConfigurationOptionsMapper.CreateOption(PanelBorder, OptionType.ChartTradingPanelThemePanelBorder),
                    ConfigurationOptionsMapper.CreateOption(AvailableValueColor, OptionType.ChartTradingPanelThemeAvailableValueColor),
                    ConfigurationOptionsMapper.CreateOption(TotalValueColor, OptionType.ChartTradingPanelThemeTotalValueColor),
                    ConfigurationOptionsMapper.CreateOption(LeverageButtonBackground, OptionType.ChartTradingPanelThemeLeverageButtonBackground),
                    ConfigurationOptionsMapper.CreateOption(LeverageButtonText, OptionType.ChartTradingPanelThemeLeverageButtonText),
                    ConfigurationOptionsMapper.CreateOption(LeverageButtonBorder, OptionType.ChartTradingPanelThemeLeverageButtonBorder),
                    ConfigurationOptionsMapper.CreateOption(InSpreadBackground, OptionType.ChartTradingPanelThemeInSpreadBackground),
                    ConfigurationOptionsMapper.CreateOption(InSpreadText, OptionType.ChartTradingPanelThemeInSpreadText)
                ]
            };
        }

        /// <summary>
        /// Assigns the constants directly rather than copying from a new instance; the handler
        /// stays attached, so any of these assignments can raise ConfigurationAreaChanged.
        /// </summary>
        public void Reset()
        {
            BuyButtonBackground = Defaults.BuyButtonBackground;
            SellButtonBackground = Defaults.SellButtonBackground;
            ButtonForeground = Defaults.ButtonForeground;
            PanelBackground = Defaults.PanelBackground;
            PanelBorder = Defaults.PanelBorder;
            AvailableValueColor = Defaults.AvailableValueColor;
            TotalValueColor = Defaults.TotalValueColor;
            LeverageButtonBackground = Defaults.LeverageButtonBackground;
            LeverageButtonText = Defaults.LeverageButtonText;
            LeverageButtonBorder = Defaults.LeverageButtonBorder;
            InSpreadBackground = Defaults.InSpreadBackground;
            InSpreadText = Defaults.InSpreadText;
        }

        /// <summary>
        /// Each constant is used in four places: the property initializer, the null fallback in the
        /// setter, the Load fallback and Reset, so editing one changes the default everywhere in
        /// this class. Because these are const members, other assemblies that read them compile the
        /// values in and keep the old value until they are rebuilt.
        /// </summary>
        public static class Defaults
        {
            public const string BuyButtonBackground = "#FF26A269";
            public const string SellButtonBackground = "#FFC01C28";
            public const string ButtonForeground = "#FFFFFFFF";
            public const string PanelBackground = "#FF1B1D24";
            public const string PanelBorder = "#FF2C2F3A";
            public const string AvailableValueColor = "#FFFFFFFF";
            public const string TotalValueColor = "#FFFFFFFF";
            public const string LeverageButtonBackground = "#FF252832";
            public const string LeverageButtonText = "#FFFFFFFF";
            public const string LeverageButtonBorder = "#FF3A3D4A";
            public const string InSpreadBackground = "#FF2A2D38";
            public const string InSpreadText = "#FFFFFFFF";
        }
    }
