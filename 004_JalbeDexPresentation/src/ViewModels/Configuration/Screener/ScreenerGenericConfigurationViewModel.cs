/*
 * Backs the generic screener settings page over AppConfiguration.ScreenerGenericConfiguration. The
 * constructor builds one ScreenerExchangeConfigurationModel for each exchange that has both spot
 * and futures settings. SyncExchangeConfigurationModel keeps at most one exchange's market panel
 * open and tracks that exchange as SelectedExchangeModel, whose market is shown in the filter and
 * alert headings. The class also manages the filtered currency pair list through the symbol search
 * helper, and the screener's text-to-speech voice, whose displayed name falls back to the overlay
 * clock voice and then to an installed voice. The event handlers attached in the constructor are
 * detached in Dispose.
 */
using CommunityToolkit.Mvvm.Input;
using Edge_tts_sharp.Model;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Font;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Configurations.OverlayClocks;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System;
using System.ComponentModel;
using JalbeDex.ApplicationCore.Utilities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.Presentation.ViewModels.Configuration.Base;
using JalbeDex.Presentation.SystemSpecific;

namespace JalbeDex.Presentation.ViewModels.Configuration.Screener
{
    public class ScreenerGenericConfigurationViewModel : BaseConfigurationAreaViewModel
    {
        /// <summary>
        /// Used only to play the preview; the voice lists come from its static GetFilteredVoices.
        /// </summary>
        private readonly OverlayClockSpeechService _speechService;

        public ScreenerGenericConfiguration GenericConfiguration => AppConfiguration.ScreenerGenericConfiguration;
        public FontFamilyConfiguration FontFamilyConfiguration => AppConfiguration.FontFamilyConfiguration;
        public EnhancedObservableCollection<CurrencyPair> FilteredCurrencyPairs => GenericConfiguration.FilteredCurrencyPairs;
        public SymbolSearchHelper SymbolSearchHelper { get; }
        public IReadOnlyList<string> ScreenerInstalledTtsVoiceNames { get; }

        /// <summary>
        /// Пустое сохранённое значение = как у часов: подставляем имя голоса из настроек оверлея часов.
        /// </summary>
        public string DisplayedScreenerTtsVoiceName
        {
            // When the clocks name is also blank, a name picked from the installed voices is
            // shown, and that name can itself be empty. The clocks name is trimmed before it is
            // returned, but the screener's own name is returned as stored.
            get
            {
                if (string.IsNullOrWhiteSpace(GenericConfiguration.TtsVoiceName))
                {
                    if (string.IsNullOrWhiteSpace(AppConfiguration.OverlayClocksConfiguration.TtsVoiceName))
                        return GetDefaultTtsVoiceNameFallback();
                    return AppConfiguration.OverlayClocksConfiguration.TtsVoiceName.Trim();
                }

                return GenericConfiguration.TtsVoiceName;
            }
        }

        public string? SelectedScreenerTtsVoiceName
        {
            // Matches the stored name against the installed voices without regard to case. A blank
            // or uninstalled stored name therefore yields null, and the selector shows no item
            // even while DisplayedScreenerTtsVoiceName shows text.
            get => ScreenerInstalledTtsVoiceNames.FirstOrDefault(v =>
                string.Equals(v, GenericConfiguration.TtsVoiceName, StringComparison.OrdinalIgnoreCase));
            set
            {
                // Null is ignored, so clearing the selector does not erase the stored name.
                if (value != null)
                    GenericConfiguration.TtsVoiceName = value;
            }
        }

        public ICommand PlayScreenerTtsPreviewCommand { get; }

        [LocalizedProperty]
        public string ScreenerFiltersText =>
            $"{L.ScreenerFiltersText} {SelectedExchangeModel?.SelectedMarketConfiguration?.ExchangeType} {SelectedExchangeModel?.SelectedMarketConfiguration?.MarketType}";

        [LocalizedProperty]
        public string ScreenerAlertsText =>
            $"{L.ScreenerAlertsText} {SelectedExchangeModel?.SelectedMarketConfiguration?.ExchangeType} {SelectedExchangeModel?.SelectedMarketConfiguration?.MarketType}";

        public ScreenerExchangeConfigurationModel? SelectedExchangeModel
        {
            get;
            set => SetProperty(ref field, value, () => { });
        }

        /// <summary>
        /// Reentry guard. Clearing the other exchanges below fires their change callbacks, and
        /// those callbacks call this method again.
        /// </summary>
        private bool _exchangeConfigurationModelSyncing;

        /// <summary>
        /// Called by an exchange model after its selection changes. Every other exchange is closed,
        /// and the caller becomes SelectedExchangeModel only if it now has an open market. So
        /// toggling spot off on the selected exchange leaves SelectedExchangeModel null.
        /// </summary>
        public void SyncExchangeConfigurationModel(ScreenerExchangeConfigurationModel model)
        {
            if (_exchangeConfigurationModelSyncing)
                return;
            _exchangeConfigurationModelSyncing = true;
            foreach (ScreenerExchangeConfigurationModel other in ExchangeConfigurations)
            {
                if (!ReferenceEquals(other, model))
                    other.SelectedMarketConfiguration = null;
            }
            SelectedExchangeModel = model.SelectedMarketConfiguration != null ? model : null;
            // Both headings read SelectedExchangeModel, so they are refreshed after it is set.
            OnPropertyChanged(nameof(ScreenerFiltersText));
            OnPropertyChanged(nameof(ScreenerAlertsText));
            _exchangeConfigurationModelSyncing = false;
        }

        public List<VolumeCalculationMode> VolumeCalculationModes { get; }
        public List<UseHardcodedVolumeMode> UseHardcodedVolumeModes { get; }
        public ObservableCollection<ScreenerExchangeConfigurationModel> ExchangeConfigurations { get; } = new();
        public int[] FontSizes { get; } = FontFamilyConfigurationModelDefaults.FontSizes;
        public ScreenerGenericConfigurationViewModel(
            AppConfiguration appConfiguration,
            SymbolSearchHelper symbolSearchHelper,
            IHandlingNotificationManager notificationManager,
            OverlayClockSpeechService speechService) : base(appConfiguration, notificationManager)
        {
            _speechService = speechService;
            // Voices are read once here, so a voice installed later is not listed until a new
            // instance is built.
            ScreenerInstalledTtsVoiceNames = LoadInstalledTtsVoices();
            PlayScreenerTtsPreviewCommand = new RelayCommand(PlayScreenerTtsPreview);
            // Both handlers are removed in Dispose; until then, the configuration objects keep a
            // reference to this view model.
            GenericConfiguration.PropertyChanged += OnGenericConfigurationPropertyChanged;
            AppConfiguration.OverlayClocksConfiguration.PropertyChanged += OnOverlayClocksConfigurationPropertyChanged;
            SymbolSearchHelper = symbolSearchHelper;
            // Restricts symbol search to the exchanges the screener supports.
            SymbolSearchHelper.SetLockedExchanges(ExchangeUtils.JalbeDexScreenerSupportedExchanges.ToList());
            VolumeCalculationModes =
            [
                new VolumeCalculationMode { DisplayName = L.AverageType, IsMedian = false },
                new VolumeCalculationMode { DisplayName = L.MedianType, IsMedian = true }
            ];
            UseHardcodedVolumeModes =
            [
                new UseHardcodedVolumeMode { DisplayName = L.ScreenerBaseVolumeText, UseHardcodedVolume = false },
                new UseHardcodedVolumeMode { DisplayName = L.ScreenerHardcodedVolumeText, UseHardcodedVolume = true }
            ];
            // Adds a clicked pair only once; Contains decides what counts as a duplicate using
            // CurrencyPair's equality. A null pair is ignored.
            SymbolSearchHelper.CurrencyPairClickedCommand = new AsyncRelayCommand<CurrencyPair>(async currencyPair =>
            {
                if (currencyPair == null)
                    return;
                if (!FilteredCurrencyPairs.Contains(currencyPair))
                    FilteredCurrencyPairs.Add(currencyPair);
            });
            RemoveCurrencyPairCommand = new AsyncRelayCommand<CurrencyPair>(async currencyPair =>
            {
                if (currencyPair == null)
                    return;
                FilteredCurrencyPairs.Remove(currencyPair);
            });
            // An exchange that lacks either the Spot or the Futures entry gets no model and does
            // not appear in the list.
            foreach (KeyValuePair<CommonExchangeType, Dictionary<MarketType, ScreenerMarketConfiguration>> kvp in GenericConfiguration.MarketConfigurations)
            {
                if (kvp.Value.TryGetValue(MarketType.Spot, out ScreenerMarketConfiguration spot) &&
                    kvp.Value.TryGetValue(MarketType.Futures, out ScreenerMarketConfiguration futures))
                {
                    ScreenerExchangeConfigurationModel exchangeConfiguration = new ScreenerExchangeConfigurationModel(
                        kvp.Key,
                        this,
                        spot,
                        futures);
                    ExchangeConfigurations.Add(exchangeConfiguration);
                }
            }
        }

        private void OnGenericConfigurationPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Both voice properties depend on TtsVoiceName, so each is refreshed. Changes to other
            // properties are ignored.
            if (e.PropertyName != nameof(ScreenerGenericConfiguration.TtsVoiceName))
                return;
            OnPropertyChanged(nameof(SelectedScreenerTtsVoiceName));
            OnPropertyChanged(nameof(DisplayedScreenerTtsVoiceName));
        }

        private void OnOverlayClocksConfigurationPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(OverlayClocksConfiguration.TtsVoiceName))
                return;
            // A non-blank screener voice takes precedence over the clocks voice, so in that case
            // changes to the clocks voice do not affect the display.
            if (!string.IsNullOrWhiteSpace(GenericConfiguration.TtsVoiceName))
                return;
            OnPropertyChanged(nameof(DisplayedScreenerTtsVoiceName));
        }

        private void PlayScreenerTtsPreview()
        {
            // Uses a Russian sample when the interface language is Russian and an English one
            // otherwise.
            string sample = ApplicationCore.Localization.Services.L.Instance.CurrentLanguage ==
                            ApplicationCore.Localization.Enums.Language.Russian
                ? "Тест голоса скринера"
                : "Screener voice test";
            // A blank stored name is passed as null rather than as blank text.
            string? voice = string.IsNullOrWhiteSpace(GenericConfiguration.TtsVoiceName)
                ? null
                : GenericConfiguration.TtsVoiceName.Trim();
            _speechService.PlayPlainTtsPreview(sample, voice);
        }

        /// <summary>
        /// Prefers the first voice whose locale starts with ru-RU, otherwise the first voice. It
        /// returns the voice's trimmed ShortName, or its trimmed Name when ShortName is blank.
        /// Having no voices, or any exception, gives an empty string.
        /// </summary>
        private static string GetDefaultTtsVoiceNameFallback()
        {
            try
            {
                var voices = OverlayClockSpeechService.GetFilteredVoices();
                if (voices == null || voices.Count == 0)
                    return string.Empty;
                var list = voices.ToList();
                eVoice? ruRu = list.FirstOrDefault(v =>
                    v.Locale?.StartsWith("ru-RU", StringComparison.OrdinalIgnoreCase) == true);
                // The list is not empty at this point, so pick is null only if its first element
                // is null.
                eVoice pick = ruRu ?? list.FirstOrDefault()!;
                if (pick == null)
                    return string.Empty;
                return string.IsNullOrWhiteSpace(pick.ShortName)
                    ? (pick.Name?.Trim() ?? string.Empty)
                    : pick.ShortName.Trim();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns each voice's ShortName, trimmed, with blanks dropped, case-insensitive
        /// duplicates removed and the result sorted without regard to case. For example, " a ", "A"
        /// and "b" become "a" and "b". Having no voices, or any exception, gives an empty list.
        /// </summary>
        private static IReadOnlyList<string> LoadInstalledTtsVoices()
        {
            try
            {
                var voices = OverlayClockSpeechService.GetFilteredVoices();
                if (voices == null || voices.Count == 0)
                    return Array.Empty<string>();
                return voices
                    .Select(v => v.ShortName)
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .Select(s => s.Trim())
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
            catch
            {
                return Array.Empty<string>();
            }
        }
        public ICommand RemoveCurrencyPairCommand { get; }

        public override void Dispose()
        {
            // Detaches the handlers added in the constructor, then disposes each exchange model.
            GenericConfiguration.PropertyChanged -= OnGenericConfigurationPropertyChanged;
            AppConfiguration.OverlayClocksConfiguration.PropertyChanged -= OnOverlayClocksConfigurationPropertyChanged;
            foreach (var exchangeConfigurationModel in ExchangeConfigurations)
            {
                exchangeConfigurationModel.Dispose();
            }
        }
    }

    /// <summary>
    /// One entry of the volume calculation selector. IsMedian is the flag copied to a market
    /// configuration's IsVolumeMedian, and DisplayName is the localized label.
    /// </summary>
    public sealed class VolumeCalculationMode
    {
        public bool IsMedian { get; set; }
        public string DisplayName { get; set; } = string.Empty;
    }

    /// <summary>
    /// One entry of the volume source selector. UseHardcodedVolume is copied to the selected market
    /// configuration's flag of the same name.
    /// </summary>
    public sealed class UseHardcodedVolumeMode
    {
        public bool UseHardcodedVolume { get; set; }
        public string DisplayName { get; set; } = string.Empty;
    }
}
