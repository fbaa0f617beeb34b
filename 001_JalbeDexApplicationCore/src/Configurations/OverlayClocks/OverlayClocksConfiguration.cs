/*
 * Holds the overlay clock window's settings as change-notifying properties and converts them to
 * and from an OverlayClocksConfigurationDTO of typed options keyed by OptionType. Load reads
 * positions and each option through ConfigurationOptionsMapper, Save writes every property back as
 * a flat option list, and Reset restores the same defaults the field initializers use. Property
 * setters normalize input: volumes clamp to 0..100, the pre-event lead clamps to 0..300 seconds,
 * and null strings become empty or the default font family. Once InitConfigurationAreaChanged has
 * run, each PropertyChanged raised on this instance is forwarded as ConfigurationAreaChanged
 * tagged with SavableConfigurationType.OverlayClocks, while position edits need
 * NotifyPositionsChanged instead.
 */
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using System.Text.RegularExpressions;

namespace JalbeDex.ApplicationCore.Configurations.OverlayClocks
{
    /// <summary>
    /// Configuration for the Overlay Clocks window.
    /// </summary>
    public class OverlayClocksConfiguration : NotifyPropertyChangedBase, IOverlayClocksConfigurationSavable
    {
        /// <summary>
        /// Per-monitor positions, assigned by reference through a plain setter rather than
        /// SetProperty, so replacing the list raises no PropertyChanged.
        /// </summary>
        private List<OverlayClockPositionDTO> Field_Positions = new();
        /// <summary>
        /// These initial values match the fallbacks Load passes to GetTypedValue and the values
        /// Reset assigns. If a default changes here, the same value must change in Load and Reset
        /// too.
        /// </summary>
        private bool Field_SpeakOnHourTransition = true;
        private bool Field_SpeakOnFiveMinBeforeFunding = true;
        /// <summary>
        /// Fifteen-minute-before-funding, five-minute and four-hour announcements start disabled,
        /// and Load and Reset both use false for them.
        /// </summary>
        private bool Field_SpeakOnFifteenMinBeforeFunding;
        private bool Field_SpeakOnFiveMinTransition;
        private bool Field_SpeakOnFourHourTransition;
        /// <summary>
        /// Starts at 0 without passing through the setter's clamp. Every later write, including
        /// those from Load and Reset, is limited to 0..300.
        /// </summary>
        private int Field_SecondsBeforeEvent;
        private bool Field_TickEverySecondUntilEvent;
        private string Field_TickSoundFilePath = string.Empty;
        /// <summary>
        /// Field initializers skip the setters, so these starting volumes (80 for sounds, 100 for
        /// TTS) must already lie inside the 0..100 range the setters enforce.
        /// </summary>
        private int Field_TickSoundVolume = 80;
        private int Field_TtsVolume = 100;
        private bool Field_ShowPairUnderClock = true;
        private bool Field_FundingVoiceMinRateEnabled;
        /// <summary>
        /// Set directly from the shared default threshold, bypassing the ValidatePositivePercent
        /// call that every later assignment through the property goes through.
        /// </summary>
        private decimal Field_FundingVoiceMinRatePercent = ScreenerMetricsUtils.DefaultFundingThreshold;
        private string Field_TtsVoiceName = string.Empty;
        /// <summary>
        /// Voice-mode fields start at the enum's default value, while Load's fallback and Reset
        /// both use OverlayClockVoiceMode.Tts explicitly.
        /// </summary>
        private OverlayClockVoiceMode Field_VoiceModeHourTransition;
        private string Field_SoundFilePathHourTransition = string.Empty;
        private int Field_SoundVolumeHourTransition = 80;
        private OverlayClockVoiceMode Field_VoiceModeFiveMinTransition;
        private string Field_SoundFilePathFiveMinTransition = string.Empty;
        private int Field_SoundVolumeFiveMinTransition = 80;
        private OverlayClockVoiceMode Field_VoiceModeFourHourTransition;
        private string Field_SoundFilePathFourHourTransition = string.Empty;
        private int Field_SoundVolumeFourHourTransition = 80;
        private OverlayClockVoiceMode Field_VoiceModeFiveMinBeforeFunding;
        private string Field_SoundFilePathFiveMinBeforeFunding = string.Empty;
        private int Field_SoundVolumeFiveMinBeforeFunding = 80;
        private OverlayClockVoiceMode Field_VoiceModeFifteenMinBeforeFunding;
        private string Field_SoundFilePathFifteenMinBeforeFunding = string.Empty;
        private int Field_SoundVolumeFifteenMinBeforeFunding = 80;
        private string Field_SpokenTextHourTransition = string.Empty;
        private string Field_SpokenTextFiveMinTransition = string.Empty;
        private string Field_SpokenTextFourHourTransition = string.Empty;
        private string Field_SpokenTextFiveMinBeforeFunding = string.Empty;
        private string Field_SpokenTextFifteenMinBeforeFunding = string.Empty;
        /// <summary>
        /// Font families start at the same family that the setters substitute for null and that
        /// Load and Reset fall back to.
        /// </summary>
        private string Field_TimeFontFamily = "Segoe UI";
        private double Field_TimeFontSize = 14d;
        private string Field_PairFontFamily = "Segoe UI";
        private double Field_PairFontSize = 11d;
        /// <summary>
        /// Fixed identity of this settings area. It is the payload of every
        /// ConfigurationAreaChanged event raised by this instance.
        /// </summary>
        private readonly SavableConfigurationType Field_ConfigurationAreaType = SavableConfigurationType.OverlayClocks;

        /// <summary>
        /// Saved positions for each monitor.
        /// </summary>
        public List<OverlayClockPositionDTO> Positions
        {
            get => Field_Positions;
            // Stores the caller's list instance as is, with no change notification. After
            // replacing or mutating positions, call NotifyPositionsChanged so
            // ConfigurationAreaChanged listeners are told.
            set => Field_Positions = value;
        }

        /// <summary>
        /// Speak announcements on hour transition.
        /// </summary>
        public bool SpeakOnHourTransition
        {
            get => Field_SpeakOnHourTransition;
            // Plain toggles like this store the value through SetProperty with no normalization.
            // Load sets them from the stored option and Reset sets them back to their initial
            // value.
            set => SetProperty(ref Field_SpeakOnHourTransition, value);
        }

        /// <summary>
        /// Speak announcements five minutes before full funding window.
        /// </summary>
        public bool SpeakOnFiveMinBeforeFunding
        {
            get => Field_SpeakOnFiveMinBeforeFunding;
            set => SetProperty(ref Field_SpeakOnFiveMinBeforeFunding, value);
        }

        /// <summary>
        /// Speak announcements fifteen minutes before full second funding window.
        /// </summary>
        public bool SpeakOnFifteenMinBeforeFunding
        {
            get => Field_SpeakOnFifteenMinBeforeFunding;
            set => SetProperty(ref Field_SpeakOnFifteenMinBeforeFunding, value);
        }

        /// <summary>
        /// Speak announcements on 5-minute boundaries.
        /// </summary>
        public bool SpeakOnFiveMinTransition
        {
            get => Field_SpeakOnFiveMinTransition;
            set => SetProperty(ref Field_SpeakOnFiveMinTransition, value);
        }

        /// <summary>
        /// Speak announcements on 4-hour boundaries.
        /// </summary>
        public bool SpeakOnFourHourTransition
        {
            get => Field_SpeakOnFourHourTransition;
            set => SetProperty(ref Field_SpeakOnFourHourTransition, value);
        }

        /// <summary>
        /// How many seconds before a boundary event to announce.
        /// 0 = announce exactly at boundary (legacy behaviour).
        /// </summary>
        public int SecondsBeforeEvent
        {
            get => Field_SecondsBeforeEvent;
            // Out-of-range input is clamped before storage. For example, 450 is stored as 300 and
            // -10 as 0, so the property only ever holds 0..300.
            set => SetProperty(ref Field_SecondsBeforeEvent, Math.Clamp(value, 0, 300));
        }

        /// <summary>
        /// When enabled, plays a tick sound every second during the pre-event window.
        /// </summary>
        public bool TickEverySecondUntilEvent
        {
            get => Field_TickEverySecondUntilEvent;
            set => SetProperty(ref Field_TickEverySecondUntilEvent, value);
        }

        /// <summary>
        /// User-selected audio file path for per-second tick sound.
        /// </summary>
        public string TickSoundFilePath
        {
            get => Field_TickSoundFilePath;
            // Null is stored as an empty string, so this property never returns null. Callers
            // should test for an empty string rather than for null.
            set => SetProperty(ref Field_TickSoundFilePath, value ?? string.Empty);
        }


        /// <summary>
        /// Playback volume for tick sound (0-100).
        /// </summary>
        public int TickSoundVolume
        {
            get => Field_TickSoundVolume;
            // Clamped to 0..100, so 150 is stored as 100 and -5 as 0. TtsVolume and each per-event
            // sound volume use the same clamp.
            set => SetProperty(ref Field_TickSoundVolume, Math.Clamp(value, 0, 100));
        }

        /// <summary>
        /// Playback volume for TTS announcements (0-100).
        /// </summary>
        public int TtsVolume
        {
            get => Field_TtsVolume;
            set => SetProperty(ref Field_TtsVolume, Math.Clamp(value, 0, 100));
        }
        
        /// <summary>
        /// Whether to show the selected pair below the clock.
        /// </summary>
        public bool ShowPairUnderClock
        {
            get => Field_ShowPairUnderClock;
            set => SetProperty(ref Field_ShowPairUnderClock, value);
        }

        /// <summary>
        /// When enabled, funding TTS is not spoken for channels whose funding rate
        /// falls below the configured minimum percent.
        /// </summary>
        public bool FundingVoiceMinRateEnabled
        {
            get => Field_FundingVoiceMinRateEnabled;
            // This is only a switch. FundingVoiceMinRatePercent keeps its value whether this is on
            // or off, and Save writes both as separate options.
            set => SetProperty(ref Field_FundingVoiceMinRateEnabled, value);
        }

        /// <summary>
        /// Minimum absolute funding rate percent (e.g. 5 = 0.05%) required
        /// before funding TTS is allowed.
        /// </summary>
        public decimal FundingVoiceMinRatePercent
        {
            get => Field_FundingVoiceMinRatePercent;
            // The incoming value passes through ScreenerMetricsUtils.ValidatePositivePercent, with
            // 5 as its second argument, and SetProperty stores whatever that call returns.
            set => SetProperty(ref Field_FundingVoiceMinRatePercent, ScreenerMetricsUtils.ValidatePositivePercent(value, 5));
        }

        /// <summary>
        /// Preferred TTS voice name.
        /// </summary>
        public string TtsVoiceName
        {
            get => Field_TtsVoiceName;
            set => SetProperty(ref Field_TtsVoiceName, value ?? string.Empty);
        }

        #region PER-EVENT SOUND SETTINGS

        /// <summary>
        /// Voice mode for hour-transition announcements (TTS or Sound).
        /// </summary>
        public OverlayClockVoiceMode VoiceModeHourTransition
        {
            get => Field_VoiceModeHourTransition;
            // Each of the five events has the same trio of properties: mode, file path and volume.
            // Each trio is set independently of TickSoundVolume and TtsVolume.
            set => SetProperty(ref Field_VoiceModeHourTransition, value);
        }

        /// <summary>
        /// User-selected audio file path for hour-transition sound mode.
        /// </summary>
        public string SoundFilePathHourTransition
        {
            get => Field_SoundFilePathHourTransition;
            // Load passes the persisted value through NormalizePersistedTickSoundPath before it
            // reaches this setter. Assignments from elsewhere only get the null-to-empty step
            // below.
            set => SetProperty(ref Field_SoundFilePathHourTransition, value ?? string.Empty);
        }

        /// <summary>
        /// Playback volume for hour-transition sound (0-100).
        /// </summary>
        public int SoundVolumeHourTransition
        {
            get => Field_SoundVolumeHourTransition;
            set => SetProperty(ref Field_SoundVolumeHourTransition, Math.Clamp(value, 0, 100));
        }

        /// <summary>
        /// Voice mode for five-minute-transition announcements (TTS or Sound).
        /// </summary>
        public OverlayClockVoiceMode VoiceModeFiveMinTransition
        {
            get => Field_VoiceModeFiveMinTransition;
            set => SetProperty(ref Field_VoiceModeFiveMinTransition, value);
        }

        /// <summary>
        /// User-selected audio file path for five-minute-transition sound mode.
        /// </summary>
        public string SoundFilePathFiveMinTransition
        {
            get => Field_SoundFilePathFiveMinTransition;
            set => SetProperty(ref Field_SoundFilePathFiveMinTransition, value ?? string.Empty);
        }

        /// <summary>
        /// Playback volume for five-minute-transition sound (0-100).
        /// </summary>
        public int SoundVolumeFiveMinTransition
        {
            get => Field_SoundVolumeFiveMinTransition;
            set => SetProperty(ref Field_SoundVolumeFiveMinTransition, Math.Clamp(value, 0, 100));
        }

        /// <summary>
        /// Voice mode for four-hour-transition announcements (TTS or Sound).
        /// </summary>
        public OverlayClockVoiceMode VoiceModeFourHourTransition
        {
            get => Field_VoiceModeFourHourTransition;
            set => SetProperty(ref Field_VoiceModeFourHourTransition, value);
        }

        /// <summary>
        /// User-selected audio file path for four-hour-transition sound mode.
        /// </summary>
        public string SoundFilePathFourHourTransition
        {
            get => Field_SoundFilePathFourHourTransition;
            set => SetProperty(ref Field_SoundFilePathFourHourTransition, value ?? string.Empty);
        }

        /// <summary>
        /// Playback volume for four-hour-transition sound (0-100).
        /// </summary>
        public int SoundVolumeFourHourTransition
        {
            get => Field_SoundVolumeFourHourTransition;
            set => SetProperty(ref Field_SoundVolumeFourHourTransition, Math.Clamp(value, 0, 100));
        }

        /// <summary>
        /// Voice mode for five-minute-before-funding announcements (TTS or Sound).
        /// </summary>
        public OverlayClockVoiceMode VoiceModeFiveMinBeforeFunding
        {
            get => Field_VoiceModeFiveMinBeforeFunding;
            set => SetProperty(ref Field_VoiceModeFiveMinBeforeFunding, value);
        }

        /// <summary>
        /// User-selected audio file path for five-minute-before-funding sound mode.
        /// </summary>
        public string SoundFilePathFiveMinBeforeFunding
        {
            get => Field_SoundFilePathFiveMinBeforeFunding;
            set => SetProperty(ref Field_SoundFilePathFiveMinBeforeFunding, value ?? string.Empty);
        }

        /// <summary>
        /// Playback volume for five-minute-before-funding sound (0-100).
        /// </summary>
        public int SoundVolumeFiveMinBeforeFunding
        {
            get => Field_SoundVolumeFiveMinBeforeFunding;
            set => SetProperty(ref Field_SoundVolumeFiveMinBeforeFunding, Math.Clamp(value, 0, 100));
        }

        /// <summary>
        /// Voice mode for fifteen-minute-before-funding announcements (TTS or Sound).
        /// </summary>
        public OverlayClockVoiceMode VoiceModeFifteenMinBeforeFunding
        {
            get => Field_VoiceModeFifteenMinBeforeFunding;
            set => SetProperty(ref Field_VoiceModeFifteenMinBeforeFunding, value);
        }

        /// <summary>
        /// User-selected audio file path for fifteen-minute-before-funding sound mode.
        /// </summary>
        public string SoundFilePathFifteenMinBeforeFunding
        {
            get => Field_SoundFilePathFifteenMinBeforeFunding;
            set => SetProperty(ref Field_SoundFilePathFifteenMinBeforeFunding, value ?? string.Empty);
        }

        /// <summary>
        /// Playback volume for fifteen-minute-before-funding sound (0-100).
        /// </summary>
        public int SoundVolumeFifteenMinBeforeFunding
        {
            get => Field_SoundVolumeFifteenMinBeforeFunding;
            set => SetProperty(ref Field_SoundVolumeFifteenMinBeforeFunding, Math.Clamp(value, 0, 100));
        }

        #endregion

        #region PER-EVENT TEXT SETTINGS

        /// <summary>
        /// User-defined spoken text for hour-transition announcements.
        /// </summary>
        public string SpokenTextHourTransition
        {
            get => Field_SpokenTextHourTransition;
            // Null becomes empty. Load passes the persisted text through the same normalizer it
            // uses for sound paths before assigning it here.
            set => SetProperty(ref Field_SpokenTextHourTransition, value ?? string.Empty);
        }

        /// <summary>
        /// User-defined spoken text for five-minute-transition announcements.
        /// </summary>
        public string SpokenTextFiveMinTransition
        {
            get => Field_SpokenTextFiveMinTransition;
            set => SetProperty(ref Field_SpokenTextFiveMinTransition, value ?? string.Empty);
        }

        /// <summary>
        /// User-defined spoken text for four-hour-transition announcements.
        /// </summary>
        public string SpokenTextFourHourTransition
        {
            get => Field_SpokenTextFourHourTransition;
            set => SetProperty(ref Field_SpokenTextFourHourTransition, value ?? string.Empty);
        }

        /// <summary>
        /// User-defined spoken text for five-minute-before-funding announcements.
        /// </summary>
        public string SpokenTextFiveMinBeforeFunding
        {
            get => Field_SpokenTextFiveMinBeforeFunding;
            set => SetProperty(ref Field_SpokenTextFiveMinBeforeFunding, value ?? string.Empty);
        }

        /// <summary>
        /// User-defined spoken text for fifteen-minute-before-funding announcements.
        /// </summary>
        public string SpokenTextFifteenMinBeforeFunding
        {
            get => Field_SpokenTextFifteenMinBeforeFunding;
            set => SetProperty(ref Field_SpokenTextFifteenMinBeforeFunding, value ?? string.Empty);
        }

        #endregion

        /// <summary>
        /// Font family used for current UTC time and countdown lines.
        /// </summary>
        public string TimeFontFamily
        {
            get => Field_TimeFontFamily;
            // Only null falls back to the default family. An empty or whitespace string is stored
            // as given.
            set => SetProperty(ref Field_TimeFontFamily, value ?? "Segoe UI");
        }

        /// <summary>
        /// Font size used for current UTC time and countdown lines.
        /// </summary>
        public double TimeFontSize
        {
            get => Field_TimeFontSize;
            // Stored without a range check, so the value is whatever the caller or the persisted
            // option supplies.
            set => SetProperty(ref Field_TimeFontSize, value);
        }

        /// <summary>
        /// Font family used for selected pair row.
        /// </summary>
        public string PairFontFamily
        {
            get => Field_PairFontFamily;
            set => SetProperty(ref Field_PairFontFamily, value ?? "Segoe UI");
        }

        /// <summary>
        /// Font size used for selected pair row and price row.
        /// </summary>
        public double PairFontSize
        {
            get => Field_PairFontSize;
            set => SetProperty(ref Field_PairFontSize, value);
        }

        /// <summary>
        /// Type of the savable configuration
        /// </summary>
        public SavableConfigurationType ConfigurationAreaType
        {
            // Returns the readonly field, so the value stays the same for the life of the
            // instance.
            get => Field_ConfigurationAreaType;
        }

        /// <summary>
        /// Configuration has changed event
        /// </summary>
        public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;

        /// <summary>
        /// Init the configuration area changed event 
        /// </summary>
        public void InitConfigurationAreaChanged()
        {
            // Removing before adding leaves exactly one subscription of OnPropertyChanged, however
            // often this runs. Because -= does nothing when the handler is not attached, the first
            // call simply subscribes. Until this is called, property changes do not reach
            // ConfigurationAreaChanged.
            UnsubscribePropertyChanged();
            SubscribePropertyChanged();
        }
        /// <summary>
        /// Called only from InitConfigurationAreaChanged, right after the matching unsubscribe.
        /// </summary>
        private void SubscribePropertyChanged()
        {
            this.PropertyChanged += this.OnPropertyChanged;
        }
        private void UnsubscribePropertyChanged()
        {
            this.PropertyChanged -= this.OnPropertyChanged;
        }
        /// <summary>
        /// Ignores which property changed and re-raises any PropertyChanged as
        /// ConfigurationAreaChanged with the area type. A Load or Reset that changes many
        /// properties therefore raises it once per change notification, not once per call.
        /// </summary>
        private void OnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            ConfigurationAreaChanged?.Invoke(this, this.ConfigurationAreaType);
        }

        /// <summary>
        /// Raises <see cref="ConfigurationAreaChanged"/> when positioning data is updated
        /// outside of a normal <see cref="PropertyChanged"/> notification.
        /// </summary>
        public void NotifyPositionsChanged()
        {
            // Needed because the Positions setter bypasses SetProperty, and a list mutated in
            // place raises nothing. This fires for any ConfigurationAreaChanged subscriber, even
            // if InitConfigurationAreaChanged was never called.
            ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
        }

        /// <summary>
        /// Applies a persisted DTO onto this instance through the property setters. As a result,
        /// every clamp, null substitution and normalization runs, and change notifications fire
        /// when subscribed.
        /// </summary>
        public void Load(OverlayClocksConfigurationDTO dto)
        {
            // A null DTO changes nothing, not even Positions.
            if (dto == null)
                return;

            // Positions are applied before the options check, and a null list becomes a new empty
            // list. Otherwise the DTO's own list instance is kept, so later edits to Positions
            // also show in that DTO.
            Positions = dto.Positions ?? [];

            // With no options, only Positions is updated. Every other setting keeps its current
            // value rather than being reset to defaults.
            if (dto.OverlayClocksOptions == null)
                return;

            // Builds the OptionType lookup once, and every GetTypedValue call below reads from
            // this same dictionary.
            Dictionary<OptionType, OptionDTO> options = ConfigurationOptionsMapper.OptionsToDictionary(dto.OverlayClocksOptions);

            // Each first argument matches the corresponding field initializer and Reset value.
            // Changing one default means changing all three places.
            SpeakOnHourTransition = ConfigurationOptionsMapper.GetTypedValue(true, OptionType.OverlayClocksSpeakOnHourTransition, options);
            SpeakOnFiveMinBeforeFunding = ConfigurationOptionsMapper.GetTypedValue(true, OptionType.OverlayClocksSpeakOnFiveMinBeforeFunding, options);
            SpeakOnFifteenMinBeforeFunding = ConfigurationOptionsMapper.GetTypedValue(false, OptionType.OverlayClocksSpeakOnFifteenMinBeforeFunding, options);
            SpeakOnFiveMinTransition = ConfigurationOptionsMapper.GetTypedValue(false, OptionType.OverlayClocksSpeakOnFiveMinTransition, options);
            SpeakOnFourHourTransition = ConfigurationOptionsMapper.GetTypedValue(false, OptionType.OverlayClocksSpeakOnFourHourTransition, options);

            // Prefer seconds-based pre-event setting. Legacy minute-based values remain supported.
            int secondsBeforeEvent = ConfigurationOptionsMapper.GetTypedValue(-1, OptionType.OverlayClocksSecondsBeforeEvent, options);
            // The -1 acts as a marker. When the seconds lookup yields a negative number, the older
            // minute-based option is read and multiplied by 60: 2 minutes gives 120 seconds, and 7
            // minutes gives 420, which the setter clamps to 300. A stored seconds value of 0 is
            // non-negative, so it wins over any minutes value.
            SecondsBeforeEvent = secondsBeforeEvent >= 0
                ? secondsBeforeEvent
                : ConfigurationOptionsMapper.GetTypedValue(0, OptionType.OverlayClocksMinutesBeforeEvent, options) * 60;

            TickEverySecondUntilEvent = ConfigurationOptionsMapper.GetTypedValue(false, OptionType.OverlayClocksTickEverySecondUntilEvent, options);
            // The tick sound path is assigned without NormalizePersistedTickSoundPath, unlike the
            // per-event paths below, so any stored text other than null is kept.
            TickSoundFilePath = ConfigurationOptionsMapper.GetTypedValue(string.Empty, OptionType.OverlayClocksTickSoundFilePath, options) ?? string.Empty;
            // Volumes read here pass through the setters' 0..100 clamp, so a stored 250 loads as
            // 100 and a stored -20 as 0.
            TickSoundVolume = ConfigurationOptionsMapper.GetTypedValue(80, OptionType.OverlayClocksTickSoundVolume, options);
            TtsVolume = ConfigurationOptionsMapper.GetTypedValue(100, OptionType.OverlayClocksTtsVolume, options);
            ShowPairUnderClock = ConfigurationOptionsMapper.GetTypedValue(true, OptionType.OverlayClocksShowPairUnderClock, options);
            FundingVoiceMinRateEnabled = ConfigurationOptionsMapper.GetTypedValue(false, OptionType.OverlayClocksFundingVoiceMinRateEnabled, options);
            // The fallback is the same shared threshold the field initializer uses. The setter
            // still runs ValidatePositivePercent on whatever value comes back.
            FundingVoiceMinRatePercent = ConfigurationOptionsMapper.GetTypedValue(ScreenerMetricsUtils.DefaultFundingThreshold, OptionType.OverlayClocksFundingVoiceMinRatePercent, options);
            TtsVoiceName = ConfigurationOptionsMapper.GetTypedValue(string.Empty, OptionType.OverlayClocksTtsVoiceName, options) ?? string.Empty;

            // Missing voice modes fall back to Tts. Each event's sound path is then filtered by
            // NormalizePersistedTickSoundPath, which can turn a stored value into an empty string.
            VoiceModeHourTransition = ConfigurationOptionsMapper.GetTypedValue(OverlayClockVoiceMode.Tts, OptionType.OverlayClocksVoiceModeHourTransition, options);
            SoundFilePathHourTransition = NormalizePersistedTickSoundPath(ConfigurationOptionsMapper.GetTypedValue(string.Empty, OptionType.OverlayClocksSoundFilePathHourTransition, options));
            SoundVolumeHourTransition = ConfigurationOptionsMapper.GetTypedValue(80, OptionType.OverlayClocksSoundVolumeHourTransition, options);

            VoiceModeFiveMinTransition = ConfigurationOptionsMapper.GetTypedValue(OverlayClockVoiceMode.Tts, OptionType.OverlayClocksVoiceModeFiveMinTransition, options);
            SoundFilePathFiveMinTransition = NormalizePersistedTickSoundPath(ConfigurationOptionsMapper.GetTypedValue(string.Empty, OptionType.OverlayClocksSoundFilePathFiveMinTransition, options));
            SoundVolumeFiveMinTransition = ConfigurationOptionsMapper.GetTypedValue(80, OptionType.OverlayClocksSoundVolumeFiveMinTransition, options);

            VoiceModeFourHourTransition = ConfigurationOptionsMapper.GetTypedValue(OverlayClockVoiceMode.Tts, OptionType.OverlayClocksVoiceModeFourHourTransition, options);
            SoundFilePathFourHourTransition = NormalizePersistedTickSoundPath(ConfigurationOptionsMapper.GetTypedValue(string.Empty, OptionType.OverlayClocksSoundFilePathFourHourTransition, options));
            SoundVolumeFourHourTransition = ConfigurationOptionsMapper.GetTypedValue(80, OptionType.OverlayClocksSoundVolumeFourHourTransition, options);

            VoiceModeFiveMinBeforeFunding = ConfigurationOptionsMapper.GetTypedValue(OverlayClockVoiceMode.Tts, OptionType.OverlayClocksVoiceModeFiveMinBeforeFunding, options);
            SoundFilePathFiveMinBeforeFunding = NormalizePersistedTickSoundPath(ConfigurationOptionsMapper.GetTypedValue(string.Empty, OptionType.OverlayClocksSoundFilePathFiveMinBeforeFunding, options));
            SoundVolumeFiveMinBeforeFunding = ConfigurationOptionsMapper.GetTypedValue(80, OptionType.OverlayClocksSoundVolumeFiveMinBeforeFunding, options);

            VoiceModeFifteenMinBeforeFunding = ConfigurationOptionsMapper.GetTypedValue(OverlayClockVoiceMode.Tts, OptionType.OverlayClocksVoiceModeFifteenMinBeforeFunding, options);
            SoundFilePathFifteenMinBeforeFunding = NormalizePersistedTickSoundPath(ConfigurationOptionsMapper.GetTypedValue(string.Empty, OptionType.OverlayClocksSoundFilePathFifteenMinBeforeFunding, options));
            SoundVolumeFifteenMinBeforeFunding = ConfigurationOptionsMapper.GetTypedValue(80, OptionType.OverlayClocksSoundVolumeFifteenMinBeforeFunding, options);

            SpokenTextHourTransition = NormalizePersistedTickSoundPath(ConfigurationOptionsMapper.GetTypedValue(string.Empty, OptionType.OverlayClocksSpokenTextHourTransition, options));
            SpokenTextFiveMinTransition = NormalizePersistedTickSoundPath(ConfigurationOptionsMapper.GetTypedValue(string.Empty, OptionType.OverlayClocksSpokenTextFiveMinTransition, options));
            SpokenTextFourHourTransition = NormalizePersistedTickSoundPath(ConfigurationOptionsMapper.GetTypedValue(string.Empty, OptionType.OverlayClocksSpokenTextFourHourTransition, options));
            SpokenTextFiveMinBeforeFunding = NormalizePersistedTickSoundPath(ConfigurationOptionsMapper.GetTypedValue(string.Empty, OptionType.OverlayClocksSpokenTextFiveMinBeforeFunding, options));
            SpokenTextFifteenMinBeforeFunding = NormalizePersistedTickSoundPath(ConfigurationOptionsMapper.GetTypedValue(string.Empty, OptionType.OverlayClocksSpokenTextFifteenMinBeforeFunding, options));

            // The trailing ?? repeats the setter's null fallback. An empty stored family is not
            // replaced.
            TimeFontFamily = ConfigurationOptionsMapper.GetTypedValue("Segoe UI", OptionType.OverlayClocksTimeFontFamily, options) ?? "Segoe UI";
            TimeFontSize = ConfigurationOptionsMapper.GetTypedValue(14d, OptionType.OverlayClocksTimeFontSize, options);
            PairFontFamily = ConfigurationOptionsMapper.GetTypedValue("Segoe UI", OptionType.OverlayClocksPairFontFamily, options) ?? "Segoe UI";
            PairFontSize = ConfigurationOptionsMapper.GetTypedValue(11d, OptionType.OverlayClocksPairFontSize, options);
        }

        /// <summary>
        /// Returns an empty string for null, for blank input, for any value containing the marker
        /// text checked below, and for the bare token pattern. Any other input comes back
        /// unchanged, including surrounding whitespace, since Trim is used only inside the regex
        /// test.
        /// </summary>
        private static string NormalizePersistedTickSoundPath(string? value)
        {
            string normalized = value ?? string.Empty;
            if (string.IsNullOrWhiteSpace(normalized))
                return string.Empty;

            // The comparison ignores case and matches anywhere in the string, so the marker in any
            // letter case, at any position, clears the value.
            if (normalized.Contains("EmbeddedAudio:", StringComparison.OrdinalIgnoreCase))
                return string.Empty;

            // Clears a value that has no slash or backslash and whose trimmed form is 16 to 32
            // lowercase ASCII letters and digits. The regex is case-sensitive, so a 20-character
            // all-lowercase token is cleared. The same token is kept if it has one uppercase
            // letter, a space inside it, or any path separator.
            if (!normalized.Contains('\\') && !normalized.Contains('/') && Regex.IsMatch(normalized.Trim(), @"^[a-z0-9]{16,32}$"))
                return string.Empty;

            return normalized;
        }

        /// <summary>
        /// Captures the current state. Positions is handed over as the same list instance, so the
        /// DTO and this object share it, and every other setting becomes one option.
        /// </summary>
        public OverlayClocksConfigurationDTO Save()
        {
            OverlayClocksConfigurationDTO dto = new()
            {
                Positions = Positions
            };

            // Writes only the seconds-based lead option, never the minute-based one, so data saved
            // here makes Load take the seconds branch. Every property Load assigns appears in this
            // list, so a new setting needs entries in Load, Save and Reset.
            dto.OverlayClocksOptions =
            [
                ConfigurationOptionsMapper.CreateOption(SpeakOnHourTransition, OptionType.OverlayClocksSpeakOnHourTransition),
                ConfigurationOptionsMapper.CreateOption(SpeakOnFiveMinBeforeFunding, OptionType.OverlayClocksSpeakOnFiveMinBeforeFunding),
                ConfigurationOptionsMapper.CreateOption(SpeakOnFifteenMinBeforeFunding, OptionType.OverlayClocksSpeakOnFifteenMinBeforeFunding),
                ConfigurationOptionsMapper.CreateOption(SpeakOnFiveMinTransition, OptionType.OverlayClocksSpeakOnFiveMinTransition),
                ConfigurationOptionsMapper.CreateOption(SpeakOnFourHourTransition, OptionType.OverlayClocksSpeakOnFourHourTransition),
                ConfigurationOptionsMapper.CreateOption(SecondsBeforeEvent, OptionType.OverlayClocksSecondsBeforeEvent),
                ConfigurationOptionsMapper.CreateOption(TickEverySecondUntilEvent, OptionType.OverlayClocksTickEverySecondUntilEvent),
                ConfigurationOptionsMapper.CreateOption(TickSoundFilePath, OptionType.OverlayClocksTickSoundFilePath),
                ConfigurationOptionsMapper.CreateOption(TickSoundVolume, OptionType.OverlayClocksTickSoundVolume),
                ConfigurationOptionsMapper.CreateOption(TtsVolume, OptionType.OverlayClocksTtsVolume),
                ConfigurationOptionsMapper.CreateOption(ShowPairUnderClock, OptionType.OverlayClocksShowPairUnderClock),
                ConfigurationOptionsMapper.CreateOption(FundingVoiceMinRateEnabled, OptionType.OverlayClocksFundingVoiceMinRateEnabled),
                ConfigurationOptionsMapper.CreateOption(FundingVoiceMinRatePercent, OptionType.OverlayClocksFundingVoiceMinRatePercent),
                ConfigurationOptionsMapper.CreateOption(TtsVoiceName, OptionType.OverlayClocksTtsVoiceName),
                ConfigurationOptionsMapper.CreateOption(VoiceModeHourTransition, OptionType.OverlayClocksVoiceModeHourTransition),
                ConfigurationOptionsMapper.CreateOption(SoundFilePathHourTransition, OptionType.OverlayClocksSoundFilePathHourTransition),
                ConfigurationOptionsMapper.CreateOption(SoundVolumeHourTransition, OptionType.OverlayClocksSoundVolumeHourTransition),
                ConfigurationOptionsMapper.CreateOption(VoiceModeFiveMinTransition, OptionType.OverlayClocksVoiceModeFiveMinTransition),
                ConfigurationOptionsMapper.CreateOption(SoundFilePathFiveMinTransition, OptionType.OverlayClocksSoundFilePathFiveMinTransition),
                ConfigurationOptionsMapper.CreateOption(SoundVolumeFiveMinTransition, OptionType.OverlayClocksSoundVolumeFiveMinTransition),
                ConfigurationOptionsMapper.CreateOption(VoiceModeFourHourTransition, OptionType.OverlayClocksVoiceModeFourHourTransition),
                ConfigurationOptionsMapper.CreateOption(SoundFilePathFourHourTransition, OptionType.OverlayClocksSoundFilePathFourHourTransition),
                ConfigurationOptionsMapper.CreateOption(SoundVolumeFourHourTransition, OptionType.OverlayClocksSoundVolumeFourHourTransition),
                ConfigurationOptionsMapper.CreateOption(VoiceModeFiveMinBeforeFunding, OptionType.OverlayClocksVoiceModeFiveMinBeforeFunding),
                ConfigurationOptionsMapper.CreateOption(SoundFilePathFiveMinBeforeFunding, OptionType.OverlayClocksSoundFilePathFiveMinBeforeFunding),
                ConfigurationOptionsMapper.CreateOption(SoundVolumeFiveMinBeforeFunding, OptionType.OverlayClocksSoundVolumeFiveMinBeforeFunding),
                ConfigurationOptionsMapper.CreateOption(VoiceModeFifteenMinBeforeFunding, OptionType.OverlayClocksVoiceModeFifteenMinBeforeFunding),
                ConfigurationOptionsMapper.CreateOption(SoundFilePathFifteenMinBeforeFunding, OptionType.OverlayClocksSoundFilePathFifteenMinBeforeFunding),
                ConfigurationOptionsMapper.CreateOption(SoundVolumeFifteenMinBeforeFunding, OptionType.OverlayClocksSoundVolumeFifteenMinBeforeFunding),
                ConfigurationOptionsMapper.CreateOption(SpokenTextHourTransition, OptionType.OverlayClocksSpokenTextHourTransition),
                ConfigurationOptionsMapper.CreateOption(SpokenTextFiveMinTransition, OptionType.OverlayClocksSpokenTextFiveMinTransition),
                ConfigurationOptionsMapper.CreateOption(SpokenTextFourHourTransition, OptionType.OverlayClocksSpokenTextFourHourTransition),
                ConfigurationOptionsMapper.CreateOption(SpokenTextFiveMinBeforeFunding, OptionType.OverlayClocksSpokenTextFiveMinBeforeFunding),
                ConfigurationOptionsMapper.CreateOption(SpokenTextFifteenMinBeforeFunding, OptionType.OverlayClocksSpokenTextFifteenMinBeforeFunding),
                ConfigurationOptionsMapper.CreateOption(TimeFontFamily, OptionType.OverlayClocksTimeFontFamily),
                ConfigurationOptionsMapper.CreateOption(TimeFontSize, OptionType.OverlayClocksTimeFontSize),
                ConfigurationOptionsMapper.CreateOption(PairFontFamily, OptionType.OverlayClocksPairFontFamily),
                ConfigurationOptionsMapper.CreateOption(PairFontSize, OptionType.OverlayClocksPairFontSize)
            ];

            return dto;
        }

        /// <summary>
        /// Restores every setting except Positions to the field-initializer defaults through the
        /// setters, so clamps apply and change notifications fire when subscribed. Window positions
        /// and the area type are left as they are.
        /// </summary>
        public void Reset()
        {
            // No setter reads another property, so the order of these assignments does not change
            // the final state.
            SpeakOnHourTransition = true;
            SpeakOnFiveMinBeforeFunding = true;
            SpeakOnFifteenMinBeforeFunding = false;
            SpeakOnFiveMinTransition = false;
            SpeakOnFourHourTransition = false;
            SecondsBeforeEvent = 0;
            TickEverySecondUntilEvent = false;
            TickSoundFilePath = string.Empty;
            TickSoundVolume = 80;
            TtsVolume = 100;
            ShowPairUnderClock = true;
            FundingVoiceMinRateEnabled = false;
            // This goes through the setter, so the default threshold is also passed through
            // ValidatePositivePercent, unlike the field initializer.
            FundingVoiceMinRatePercent = ScreenerMetricsUtils.DefaultFundingThreshold;
            TtsVoiceName = string.Empty;

            VoiceModeHourTransition = OverlayClockVoiceMode.Tts;
            SoundFilePathHourTransition = string.Empty;
            SoundVolumeHourTransition = 80;

            VoiceModeFiveMinTransition = OverlayClockVoiceMode.Tts;
            SoundFilePathFiveMinTransition = string.Empty;
            SoundVolumeFiveMinTransition = 80;

            VoiceModeFourHourTransition = OverlayClockVoiceMode.Tts;
            SoundFilePathFourHourTransition = string.Empty;
            SoundVolumeFourHourTransition = 80;

            VoiceModeFiveMinBeforeFunding = OverlayClockVoiceMode.Tts;
            SoundFilePathFiveMinBeforeFunding = string.Empty;
            SoundVolumeFiveMinBeforeFunding = 80;

            VoiceModeFifteenMinBeforeFunding = OverlayClockVoiceMode.Tts;
            SoundFilePathFifteenMinBeforeFunding = string.Empty;
            SoundVolumeFifteenMinBeforeFunding = 80;

            SpokenTextHourTransition = string.Empty;
            SpokenTextFiveMinTransition = string.Empty;
            SpokenTextFourHourTransition = string.Empty;
            SpokenTextFiveMinBeforeFunding = string.Empty;
            SpokenTextFifteenMinBeforeFunding = string.Empty;
            // Font values match the field initializers: the default family, 14 for the time text
            // and 11 for the pair row.
            TimeFontFamily = "Segoe UI";
            TimeFontSize = 14;
            PairFontFamily = "Segoe UI";
            PairFontSize = 11;
        }
    }
}
