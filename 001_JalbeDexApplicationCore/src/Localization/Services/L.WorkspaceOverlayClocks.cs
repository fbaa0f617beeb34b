/*
 * Supplies translated display strings for one part of L: automatic level and trend settings,
 * aggregated exchange sets, window and chart placement, order book compression, dynamic precision,
 * level-triggered highlighting, and the overlay clock voice, sound and font options. Each property
 * is a getter-only expression that passes one TranslationKey member to the Instance indexer and
 * returns the result. No string is stored here, so every read repeats the lookup and gets whatever
 * the indexer returns at that moment. Every property carries LocalizedProperty, and the class
 * derives from NotifyPropertyChangedBase.
 */
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Localization.Services;

public partial class L : NotifyPropertyChangedBase
{
    #region Localized properties

    /// <summary>
    /// These four properties cover automatic levels: two coefficients, then a distance filter
    /// toggle and its percent. In most of this region the key name is the property name without the
    /// trailing Text, so renaming a property here does not change the key it reads.
    /// </summary>
    [LocalizedProperty]
    public string AutoLevelsVolumeThresholdCoefText => Instance[TranslationKey.AutoLevelsVolumeThresholdCoef];

    [LocalizedProperty]
    public string AutoLevelsMaxLevelDistCoefText => Instance[TranslationKey.AutoLevelsMaxLevelDistCoef];

    [LocalizedProperty]
    public string AutoLevelsDistanceFilterEnabledText => Instance[TranslationKey.AutoLevelsDistanceFilterEnabled];

    [LocalizedProperty]
    public string AutoLevelsDistanceFilterPercentText => Instance[TranslationKey.AutoLevelsDistanceFilterPercent];

    /// <summary>
    /// The automatic trend texts mirror the level ones, with the distance filter pair repeated and
    /// minimum touches and touch tolerance in place of the coefficients.
    /// </summary>
    [LocalizedProperty]
    public string AutoTrendsMinTouchesText => Instance[TranslationKey.AutoTrendsMinTouches];

    [LocalizedProperty]
    public string AutoTrendsDistanceFilterEnabledText => Instance[TranslationKey.AutoTrendsDistanceFilterEnabled];

    [LocalizedProperty]
    public string AutoTrendsDistanceFilterPercentText => Instance[TranslationKey.AutoTrendsDistanceFilterPercent];

    [LocalizedProperty]
    public string AutoTrendsTouchToleranceText => Instance[TranslationKey.AutoTrendsTouchTolerance];

    [LocalizedProperty]
    public string SessionStatusModeText => Instance[TranslationKey.SessionStatusMode];

    [LocalizedProperty]
    public string AllowedAggregatedExchangesSetText => Instance[TranslationKey.AllowedAggregatedExchangesSet];

    /// <summary>
    /// Here the key itself ends in Text, so the property name and the key name are identical rather
    /// than differing by a suffix. Keep the key spelled exactly as it appears in TranslationKey if
    /// either side is renamed.
    /// </summary>
    [LocalizedProperty]
    public string IncludeInAggregatedSetText => Instance[TranslationKey.IncludeInAggregatedSetText];

    /// <summary>
    /// As with the property above, the key already carries the Text ending and matches the property
    /// name exactly.
    /// </summary>
    [LocalizedProperty]
    public string AggregatedSetInstrumentsChoiceText => Instance[TranslationKey.AggregatedSetInstrumentsChoiceText];

    [LocalizedProperty]
    public string VisualDisplaySectionNameText => Instance[TranslationKey.VisualDisplaySectionName];

    /// <summary>
    /// One label and two mode names, windowed and fullscreen, are read as three separate keys
    /// rather than one formatted string.
    /// </summary>
    [LocalizedProperty]
    public string WindowDisplayModeLabelText => Instance[TranslationKey.WindowDisplayModeLabel];

    [LocalizedProperty]
    public string WindowDisplayModeWindowedText => Instance[TranslationKey.WindowDisplayModeWindowed];

    [LocalizedProperty]
    public string WindowDisplayModeFullscreenText => Instance[TranslationKey.WindowDisplayModeFullscreen];

    /// <summary>
    /// The chart position label and its two choices, top and bottom, are likewise three separate
    /// keys.
    /// </summary>
    [LocalizedProperty]
    public string AggregatedSetChartPositionLabelText =>
        Instance[TranslationKey.AggregatedSetChartPositionLabel];

    [LocalizedProperty]
    public string ChartPositionTopText => Instance[TranslationKey.ChartPositionTop];

    [LocalizedProperty]
    public string ChartPositionBottomText => Instance[TranslationKey.ChartPositionBottom];

    /// <summary>
    /// The auto switch tab and single tab texts are independent lookups. Nothing in this file ties
    /// them together as alternatives.
    /// </summary>
    [LocalizedProperty]
    public string AggregatedSetAutoSwitchTabText =>
        Instance[TranslationKey.AggregatedSetAutoSwitchTab];

    [LocalizedProperty]
    public string AggregatedSetSingleTabText =>
        Instance[TranslationKey.AggregatedSetSingleTab];

    /// <summary>
    /// The per-set compression percent label is separate from the workspace-wide apply action and
    /// hint that follow it.
    /// </summary>
    [LocalizedProperty]
    public string AggregatedSetOrderBookCompressionPercentText =>
        Instance[TranslationKey.AggregatedSetOrderBookCompressionPercent];

    [LocalizedProperty]
    public string ApplyOrderBookCompressionToWorkspaceActionText =>
        Instance[TranslationKey.ApplyOrderBookCompressionToWorkspaceAction];

    [LocalizedProperty]
    public string ApplyOrderBookCompressionToWorkspaceHintText =>
        Instance[TranslationKey.ApplyOrderBookCompressionToWorkspaceHint];

    /// <summary>
    /// This is the only property whose name differs from its key by more than the Text suffix: the
    /// property says PercentLabelText while the key is
    /// WorkspaceDefaultOrderBookCompressionPercentText. A search by property name will not find the
    /// key.
    /// </summary>
    [LocalizedProperty]
    public string WorkspaceDefaultOrderBookCompressionPercentLabelText =>
        Instance[TranslationKey.WorkspaceDefaultOrderBookCompressionPercentText];

    /// <summary>
    /// The hint for the workspace default uses the regular naming and pairs with the label above.
    /// </summary>
    [LocalizedProperty]
    public string WorkspaceDefaultOrderBookCompressionPercentHintText =>
        Instance[TranslationKey.WorkspaceDefaultOrderBookCompressionPercentHint];

    /// <summary>
    /// Increase and decrease precision each come as an action text plus a hint text, giving four
    /// keys in total.
    /// </summary>
    [LocalizedProperty]
    public string IncreaseDynamicPrecisionInWorkspaceActionText =>
        Instance[TranslationKey.IncreaseDynamicPrecisionInWorkspaceAction];

    [LocalizedProperty]
    public string IncreaseDynamicPrecisionInWorkspaceHintText =>
        Instance[TranslationKey.IncreaseDynamicPrecisionInWorkspaceHint];

    [LocalizedProperty]
    public string DecreaseDynamicPrecisionInWorkspaceActionText =>
        Instance[TranslationKey.DecreaseDynamicPrecisionInWorkspaceAction];

    [LocalizedProperty]
    public string DecreaseDynamicPrecisionInWorkspaceHintText =>
        Instance[TranslationKey.DecreaseDynamicPrecisionInWorkspaceHint];

    /// <summary>
    /// The level-triggered section holds one title, three enable toggles (tab highlight, instrument
    /// highlight, tab open) and a highlight repeat count. The screener exchanges title sits among
    /// them but belongs to another group.
    /// </summary>
    [LocalizedProperty]
    public string LevelTriggeredConfigurationText => Instance[TranslationKey.LevelTriggeredConfiguration];

    [LocalizedProperty]
    public string EnableLevelTriggeredTabHighlightText =>
        Instance[TranslationKey.EnableLevelTriggeredTabHighlight];

    [LocalizedProperty]
    public string EnableLevelTriggeredInstrumentHighlightText =>
        Instance[TranslationKey.EnableLevelTriggeredInstrumentHighlight];

    [LocalizedProperty]
    public string ScreenerExchangesConfigurationText =>
        Instance[TranslationKey.ScreenerExchangesConfiguration];

    [LocalizedProperty]
    public string EnableLevelTriggeredTabOpenText => Instance[TranslationKey.EnableLevelTriggeredTabOpen];

    [LocalizedProperty]
    public string LevelTriggeredHighlightRepeatCountText => Instance[TranslationKey.LevelTriggeredHighlightRepeatCount];

    /// <summary>
    /// The overlay clock texts begin here. Five speak-on toggles follow: hour, five-minute and
    /// four-hour transitions, and five and fifteen minutes before funding.
    /// </summary>
    [LocalizedProperty]
    public string OverlayClocksConfigurationText => Instance[TranslationKey.OverlayClocksConfiguration];

    [LocalizedProperty]
    public string OverlayClocksSpeakOnHourTransitionText =>
        Instance[TranslationKey.OverlayClocksSpeakOnHourTransition];

    [LocalizedProperty]
    public string OverlayClocksSpeakOnFiveMinBeforeFundingText =>
        Instance[TranslationKey.OverlayClocksSpeakOnFiveMinBeforeFunding];

    [LocalizedProperty]
    public string OverlayClocksSpeakOnFifteenMinBeforeFundingText =>
        Instance[TranslationKey.OverlayClocksSpeakOnFifteenMinBeforeFunding];

    [LocalizedProperty]
    public string OverlayClocksSpeakOnFiveMinTransitionText =>
        Instance[TranslationKey.OverlayClocksSpeakOnFiveMinTransition];

    [LocalizedProperty]
    public string OverlayClocksSpeakOnFourHourTransitionText =>
        Instance[TranslationKey.OverlayClocksSpeakOnFourHourTransition];

    /// <summary>
    /// The lead time before an event is labelled in both minutes and seconds, alongside a toggle
    /// for ticking every second until the event.
    /// </summary>
    [LocalizedProperty]
    public string OverlayClocksMinutesBeforeEventText =>
        Instance[TranslationKey.OverlayClocksMinutesBeforeEvent];

    [LocalizedProperty]
    public string OverlayClocksSecondsBeforeEventText =>
        Instance[TranslationKey.OverlayClocksSecondsBeforeEvent];

    [LocalizedProperty]
    public string OverlayClocksTickEverySecondUntilEventText =>
        Instance[TranslationKey.OverlayClocksTickEverySecondUntilEvent];

    [LocalizedProperty]
    public string OverlayClocksTtsVoiceNameText => Instance[TranslationKey.OverlayClocksTtsVoiceName];

    [LocalizedProperty]
    public string OverlayClocksSoundFilePathText => Instance[TranslationKey.OverlayClocksSoundFilePath];

    /// <summary>
    /// Each of the five spoken-text labels below matches one of the five speak-on toggles above by
    /// event name, one to one.
    /// </summary>
    [LocalizedProperty]
    public string OverlayClocksSpokenTextHourTransitionText =>
        Instance[TranslationKey.OverlayClocksSpokenTextHourTransition];

    [LocalizedProperty]
    public string OverlayClocksSpokenTextFiveMinTransitionText =>
        Instance[TranslationKey.OverlayClocksSpokenTextFiveMinTransition];

    [LocalizedProperty]
    public string OverlayClocksSpokenTextFourHourTransitionText =>
        Instance[TranslationKey.OverlayClocksSpokenTextFourHourTransition];

    [LocalizedProperty]
    public string OverlayClocksSpokenTextFiveMinBeforeFundingText =>
        Instance[TranslationKey.OverlayClocksSpokenTextFiveMinBeforeFunding];

    [LocalizedProperty]
    public string OverlayClocksSpokenTextFifteenMinBeforeFundingText =>
        Instance[TranslationKey.OverlayClocksSpokenTextFifteenMinBeforeFunding];

    /// <summary>
    /// The time display and the pair display each get a font family label and a font size label.
    /// </summary>
    [LocalizedProperty]
    public string OverlayClocksTimeFontFamilyText => Instance[TranslationKey.OverlayClocksTimeFontFamily];

    [LocalizedProperty]
    public string OverlayClocksTimeFontSizeText => Instance[TranslationKey.OverlayClocksTimeFontSize];

    [LocalizedProperty]
    public string OverlayClocksPairFontFamilyText => Instance[TranslationKey.OverlayClocksPairFontFamily];

    [LocalizedProperty]
    public string OverlayClocksPairFontSizeText => Instance[TranslationKey.OverlayClocksPairFontSize];

    /// <summary>
    /// The hint and the phrases title describe the spoken-text group as a whole rather than any
    /// single event.
    /// </summary>
    [LocalizedProperty]
    public string OverlayClocksSpokenTextHintText => Instance[TranslationKey.OverlayClocksSpokenTextHint];

    [LocalizedProperty]
    public string OverlayClocksSpokenPhrasesTitleText =>
        Instance[TranslationKey.OverlayClocksSpokenPhrasesTitle];

    /// <summary>
    /// There are two voice mode names, TTS and custom, each read from its own key.
    /// </summary>
    [LocalizedProperty]
    public string OverlayClocksVoiceModeTtsText => Instance[TranslationKey.OverlayClocksVoiceModeTts];

    [LocalizedProperty]
    public string OverlayClocksVoiceModeCustomText =>
        Instance[TranslationKey.OverlayClocksVoiceModeCustom];

    /// <summary>
    /// The property name equals the key name here, the same pattern as the aggregated set texts
    /// above.
    /// </summary>
    [LocalizedProperty]
    public string OverlayClocksPreviewText => Instance[TranslationKey.OverlayClocksPreviewText];

    [LocalizedProperty]
    public string OverlayClocksEventTickSectionTitleText =>
        Instance[TranslationKey.OverlayClocksEventTickSectionTitle];

    /// <summary>
    /// The tick sound has its own file and volume labels, separate from the TTS volume further
    /// down. A play button text follows them.
    /// </summary>
    [LocalizedProperty]
    public string OverlayClocksTickSoundFileText => Instance[TranslationKey.OverlayClocksTickSoundFile];

    [LocalizedProperty]
    public string OverlayClocksTickSoundVolumeText => Instance[TranslationKey.OverlayClocksTickSoundVolume];

    [LocalizedProperty]
    public string OverlayClocksPlayCurrentSoundText =>
        Instance[TranslationKey.OverlayClocksPlayCurrentSound];

    [LocalizedProperty]
    public string OverlayClocksTtsSectionTitleText =>
        Instance[TranslationKey.OverlayClocksTtsSectionTitle];

    /// <summary>
    /// The TTS volume label and the play example button text form the TTS section together with its
    /// title above.
    /// </summary>
    [LocalizedProperty]
    public string OverlayClocksTtsVolumeText => Instance[TranslationKey.OverlayClocksTtsVolume];

    [LocalizedProperty]
    public string OverlayClocksPlayTtsExampleText => Instance[TranslationKey.OverlayClocksPlayTtsExample];

    /// <summary>
    /// The show pair toggle relates to the pair font settings earlier in the file.
    /// </summary>
    [LocalizedProperty]
    public string OverlayClocksShowPairUnderClockText =>
        Instance[TranslationKey.OverlayClocksShowPairUnderClock];

    /// <summary>
    /// A toggle and a percent label gate funding announcements by a minimum rate.
    /// </summary>
    [LocalizedProperty]
    public string OverlayClocksFundingVoiceMinRateEnabledText =>
        Instance[TranslationKey.OverlayClocksFundingVoiceMinRateEnabled];

    [LocalizedProperty]
    public string OverlayClocksFundingVoiceMinRatePercentText =>
        Instance[TranslationKey.OverlayClocksFundingVoiceMinRatePercent];

    /// <summary>
    /// These four texts report TTS outcomes: error 403, playing, an empty example, and a
    /// zero-volume hint. Each is read like any other label, with no argument formatting.
    /// </summary>
    [LocalizedProperty]
    public string OverlayClocksTtsError403Text => Instance[TranslationKey.OverlayClocksTtsError403];

    [LocalizedProperty]
    public string OverlayClocksTtsPlayingText => Instance[TranslationKey.OverlayClocksTtsPlaying];

    [LocalizedProperty]
    public string OverlayClocksTtsExampleEmptyText => Instance[TranslationKey.OverlayClocksTtsExampleEmpty];

    [LocalizedProperty]
    public string OverlayClocksTtsVolumeZeroHintText =>
        Instance[TranslationKey.OverlayClocksTtsVolumeZeroHint];

    #endregion
}
