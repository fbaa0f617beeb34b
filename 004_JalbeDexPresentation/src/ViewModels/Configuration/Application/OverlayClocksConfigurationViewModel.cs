/*
 * Backs the overlay clocks settings page. It exposes the OverlayClocksConfiguration from the app
 * configuration and derives per-event visibility flags, voice-mode labels and effective spoken
 * texts from it. It also offers commands that pick sound files and play previews through
 * OverlayClockSpeechService. Setters write straight into the configuration, and the constructor
 * subscribes to its PropertyChanged so the matching derived properties get change notifications.
 * All five clock events share the same helper switches keyed by OverlayClockEventType. Installed
 * TTS voice names and the default voice are read once during construction and are not refreshed
 * afterwards.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Font;
using JalbeDex.ApplicationCore.Configurations.OverlayClocks;
using Edge_tts_sharp.Model;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.ViewModels.Configuration.Base;

using Microsoft.Win32;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application;

public class OverlayClocksConfigurationViewModel : BaseConfigurationAreaViewModel
{
    public OverlayClocksConfiguration GenericConfiguration => AppConfiguration.OverlayClocksConfiguration;

    public FontFamilyConfiguration FontFamilyConfiguration => AppConfiguration.FontFamilyConfiguration;

    /// <summary>
    /// Options for the voice-mode pickers, in display order: TTS first, then the custom sound file.
    /// </summary>
    public static IReadOnlyList<OverlayClockVoiceMode> VoiceModes { get; } =
    [
        OverlayClockVoiceMode.Tts,
        OverlayClockVoiceMode.Custom
    ];

    /// <summary>
    /// Maps a configuration property name for a voice mode to its event, so OnConfigPropertyChanged
    /// knows which trio of visibility and label properties to refresh. Keys come from nameof and
    /// are compared ordinally, so only exact property names match.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, OverlayClockEventType>
        VoiceModeConfigToEvent =
            new Dictionary<string, OverlayClockEventType>(StringComparer.Ordinal)
            {
                [nameof(OverlayClocksConfiguration.VoiceModeHourTransition)] =
                    OverlayClockEventType.HourTransition,
                [nameof(OverlayClocksConfiguration.VoiceModeFiveMinTransition)] =
                    OverlayClockEventType.FiveMinTransition,
                [nameof(OverlayClocksConfiguration.VoiceModeFourHourTransition)] =
                    OverlayClockEventType.FourHourTransition,
                [nameof(OverlayClocksConfiguration.VoiceModeFiveMinBeforeFunding)] =
                    OverlayClockEventType.FiveMinBeforeFunding,
                [nameof(OverlayClocksConfiguration.VoiceModeFifteenMinBeforeFunding)] =
                    OverlayClockEventType.FifteenMinBeforeFunding
            };

    /// <summary>
    /// Maps a configuration spoken-text property name to the view-model property that shows its
    /// effective text. When the raw text changes, the displayed text (which may be a default) gets
    /// re-read.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string>
        SpokenTextConfigToVmProperty =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                [nameof(OverlayClocksConfiguration.SpokenTextHourTransition)] =
                    nameof(EffectiveSpokenTextHourTransition),
                [nameof(OverlayClocksConfiguration.SpokenTextFiveMinTransition)] =
                    nameof(EffectiveSpokenTextFiveMinTransition),
                [nameof(OverlayClocksConfiguration.SpokenTextFourHourTransition)] =
                    nameof(EffectiveSpokenTextFourHourTransition),
                [nameof(OverlayClocksConfiguration.SpokenTextFiveMinBeforeFunding)] =
                    nameof(EffectiveSpokenTextFiveMinBeforeFunding),
                [nameof(OverlayClocksConfiguration.SpokenTextFifteenMinBeforeFunding)] =
                    nameof(EffectiveSpokenTextFifteenMinBeforeFunding)
            };

    private readonly OverlayClockSpeechService _speechService;
    /// <summary>
    /// Voice shown when the configuration names none; computed once in the constructor and empty
    /// when no voice could be found.
    /// </summary>
    private readonly string _defaultTtsVoiceName;

    /// <summary>
    /// Trimmed, de-duplicated, sorted short names of the available TTS voices; empty if loading
    /// failed.
    /// </summary>
    public IReadOnlyList<string> InstalledTtsVoiceNames { get; }

    /// <summary>
    /// Falls back to the default voice name when the configured name is null, empty or whitespace,
    /// so the UI shows which voice would actually be used.
    /// </summary>
    public string DisplayedTtsVoiceName =>
        !string.IsNullOrWhiteSpace(GenericConfiguration.TtsVoiceName)
            ? GenericConfiguration.TtsVoiceName
            : _defaultTtsVoiceName;

    public string? SelectedTtsVoiceName
    {
        // Returns the installed entry that matches the configured name ignoring case, so the
        // picker selects the listed spelling. It returns null when the configured voice is not in
        // the installed list.
        get => InstalledTtsVoiceNames.FirstOrDefault(v =>
            string.Equals(v, GenericConfiguration.TtsVoiceName,
                StringComparison.OrdinalIgnoreCase));
        set
        {
            // A null value, such as a picker losing its selection, is ignored so the stored voice
            // name is not wiped.
            if (value is not null)
                GenericConfiguration.TtsVoiceName = value;
        }
    }

    /// <summary>
    /// Each event has three derived properties: TTS visibility, custom-sound visibility and the
    /// localized mode label. NotifyEventDependentProperties refreshes all three when that event's
    /// voice mode changes.
    /// </summary>
    public bool IsTtsVisibleHourTransition => IsTtsVisible(OverlayClockEventType.HourTransition);

    public bool IsCustomSoundVisibleHourTransition =>
        IsCustomSoundVisible(OverlayClockEventType.HourTransition);

    public string DisplayedVoiceModeHourTransition =>
        GetDisplayedVoiceMode(OverlayClockEventType.HourTransition);

    public bool IsTtsVisibleFiveMinTransition => IsTtsVisible(OverlayClockEventType.FiveMinTransition);

    public bool IsCustomSoundVisibleFiveMinTransition =>
        IsCustomSoundVisible(OverlayClockEventType.FiveMinTransition);

    public string DisplayedVoiceModeFiveMinTransition =>
        GetDisplayedVoiceMode(OverlayClockEventType.FiveMinTransition);

    public bool IsTtsVisibleFourHourTransition =>
        IsTtsVisible(OverlayClockEventType.FourHourTransition);

    public bool IsCustomSoundVisibleFourHourTransition =>
        IsCustomSoundVisible(OverlayClockEventType.FourHourTransition);

    public string DisplayedVoiceModeFourHourTransition =>
        GetDisplayedVoiceMode(OverlayClockEventType.FourHourTransition);

    public bool IsTtsVisibleFiveMinBeforeFunding =>
        IsTtsVisible(OverlayClockEventType.FiveMinBeforeFunding);

    public bool IsCustomSoundVisibleFiveMinBeforeFunding =>
        IsCustomSoundVisible(OverlayClockEventType.FiveMinBeforeFunding);

    public string DisplayedVoiceModeFiveMinBeforeFunding =>
        GetDisplayedVoiceMode(OverlayClockEventType.FiveMinBeforeFunding);

    public bool IsTtsVisibleFifteenMinBeforeFunding =>
        IsTtsVisible(OverlayClockEventType.FifteenMinBeforeFunding);

    public bool IsCustomSoundVisibleFifteenMinBeforeFunding =>
        IsCustomSoundVisible(OverlayClockEventType.FifteenMinBeforeFunding);

    public string DisplayedVoiceModeFifteenMinBeforeFunding =>
        GetDisplayedVoiceMode(OverlayClockEventType.FifteenMinBeforeFunding);

    /// <summary>
    /// Reads return the configured text or a language-dependent default when that text is blank.
    /// Writes store the raw value, so clearing the box makes the default reappear.
    /// </summary>
    public string EffectiveSpokenTextHourTransition
    {
        get => GetEffectiveSpokenText(OverlayClockEventType.HourTransition);
        set => SetSpokenText(OverlayClockEventType.HourTransition, value);
    }

    public string EffectiveSpokenTextFiveMinTransition
    {
        get => GetEffectiveSpokenText(OverlayClockEventType.FiveMinTransition);
        set => SetSpokenText(OverlayClockEventType.FiveMinTransition, value);
    }

    public string EffectiveSpokenTextFourHourTransition
    {
        get => GetEffectiveSpokenText(OverlayClockEventType.FourHourTransition);
        set => SetSpokenText(OverlayClockEventType.FourHourTransition, value);
    }

    public string EffectiveSpokenTextFiveMinBeforeFunding
    {
        get => GetEffectiveSpokenText(OverlayClockEventType.FiveMinBeforeFunding);
        set => SetSpokenText(OverlayClockEventType.FiveMinBeforeFunding, value);
    }

    public string EffectiveSpokenTextFifteenMinBeforeFunding
    {
        get => GetEffectiveSpokenText(OverlayClockEventType.FifteenMinBeforeFunding);
        set => SetSpokenText(OverlayClockEventType.FifteenMinBeforeFunding, value);
    }

    public FontFamilyConfigurationModel? SelectedTimeFontModel
    {
        // Matches the configured time font name against the available font models ignoring case;
        // null when no model has that name.
        get => FontFamilyConfiguration.FontFamilyConfigurationModels.FirstOrDefault(m =>
            string.Equals(m.FontFamilyName, GenericConfiguration.TimeFontFamily,
                StringComparison.OrdinalIgnoreCase));
        // Clearing the selection stores "Consolas" rather than null, so the time font always has a
        // name.
        set => GenericConfiguration.TimeFontFamily = value?.FontFamilyName ?? "Consolas";
    }

    public FontFamilyConfigurationModel? SelectedPairFontModel
    {
        get => FontFamilyConfiguration.FontFamilyConfigurationModels.FirstOrDefault(m =>
            string.Equals(m.FontFamilyName, GenericConfiguration.PairFontFamily,
                StringComparison.OrdinalIgnoreCase));
        // Clearing the selection stores "Segoe UI" rather than null.
        set => GenericConfiguration.PairFontFamily = value?.FontFamilyName ?? "Segoe UI";
    }

    public System.Windows.Input.ICommand PickSoundFileCommand { get; }
    public System.Windows.Input.ICommand PlayPreviewCommand { get; }
    public System.Windows.Input.ICommand PickTickSoundFileCommand { get; }
    public System.Windows.Input.ICommand PlayTickPreviewCommand { get; }
    public System.Windows.Input.ICommand PlayTtsExampleCommand { get; }

    public OverlayClocksConfigurationViewModel(AppConfiguration appConfiguration,
        IHandlingNotificationManager notificationManager,
        OverlayClockSpeechService speechService) : base(appConfiguration, notificationManager)
    {
        _speechService = speechService;

        InstalledTtsVoiceNames = LoadInstalledTtsVoices();
        _defaultTtsVoiceName = GetDefaultTtsVoiceName();

        // These two commands take the OverlayClockEventType as their command parameter, so one
        // command serves all five events.
        PickSoundFileCommand = new RelayCommand<OverlayClockEventType>(PickSoundFile);
        PlayPreviewCommand = new RelayCommand<OverlayClockEventType>(PlayPreview);
        PickTickSoundFileCommand = new RelayCommand(PickTickSoundFile);
        PlayTickPreviewCommand = new RelayCommand(PlayTickPreview);
        PlayTtsExampleCommand = new RelayCommand(PlayTtsExample);

        // Subscribed last, after voices and commands exist, so handlers never see a half-built
        // view model.
        GenericConfiguration.PropertyChanged += OnConfigPropertyChanged;
    }

    /// <summary>
    /// Translates configuration property names into notifications for the view-model properties
    /// derived from them. For example, a change to VoiceModeFiveMinTransition raises
    /// IsTtsVisibleFiveMinTransition, IsCustomSoundVisibleFiveMinTransition and
    /// DisplayedVoiceModeFiveMinTransition. Names with no mapping are ignored.
    /// </summary>
    private void OnConfigPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var prop = e.PropertyName;
        // A null property name carries no specific property, and none of the checks below could
        // match it.
        if (prop is null)
            return;

        // Voice-mode properties are checked first and return early, so one change name triggers at
        // most one branch.
        if (TryGetEventTypeForVoiceMode(prop, out var eventType) && eventType is not null)
        {
            NotifyEventDependentProperties(eventType.Value);
            return;
        }

        if (TryGetVmPropertyForSpokenText(prop, out var textVmProp) && textVmProp is not null)
        {
            OnPropertyChanged(textVmProp);
            return;
        }

        // A voice-name change affects both the matched picker entry and the displayed fallback
        // name, so both are raised.
        if (prop == nameof(OverlayClocksConfiguration.TtsVoiceName))
        {
            OnPropertyChanged(nameof(SelectedTtsVoiceName));
            OnPropertyChanged(nameof(DisplayedTtsVoiceName));
        }
        else if (prop == nameof(OverlayClocksConfiguration.TimeFontFamily))
            OnPropertyChanged(nameof(SelectedTimeFontModel));
        else if (prop == nameof(OverlayClocksConfiguration.PairFontFamily))
            OnPropertyChanged(nameof(SelectedPairFontModel));
    }

    private static bool TryGetEventTypeForVoiceMode(string configPropertyName,
        out OverlayClockEventType? eventType)
    {
        if (VoiceModeConfigToEvent.TryGetValue(configPropertyName, out var mapped))
        {
            eventType = mapped;
            return true;
        }

        eventType = null;
        return false;
    }

    private static bool TryGetVmPropertyForSpokenText(string configPropertyName,
        out string? vmPropertyName)
    {
        var found = SpokenTextConfigToVmProperty.TryGetValue(configPropertyName,
            out var mapped);
        // When the lookup fails, mapped is null and the caller checks found before using it.
        vmPropertyName = mapped!;
        return found;
    }

    /// <summary>
    /// Reads the stored voice mode for an event; event values outside the five handled here fall
    /// back to TTS.
    /// </summary>
    private OverlayClockVoiceMode GetVoiceMode(OverlayClockEventType eventType) =>
        eventType switch
        {
            OverlayClockEventType.HourTransition => GenericConfiguration.VoiceModeHourTransition,
            OverlayClockEventType.FiveMinTransition =>
                GenericConfiguration.VoiceModeFiveMinTransition,
            OverlayClockEventType.FourHourTransition =>
                GenericConfiguration.VoiceModeFourHourTransition,
            OverlayClockEventType.FiveMinBeforeFunding =>
                GenericConfiguration.VoiceModeFiveMinBeforeFunding,
            OverlayClockEventType.FifteenMinBeforeFunding =>
                GenericConfiguration.VoiceModeFifteenMinBeforeFunding,
            _ => OverlayClockVoiceMode.Tts
        };

    /// <summary>
    /// Any mode other than TTS gets the custom label, so a new enum member would display as custom.
    /// </summary>
    private static string GetVoiceModeDisplayString(OverlayClockVoiceMode mode) =>
        mode switch
        {
            OverlayClockVoiceMode.Tts => L.Instance[JalbeDex.ApplicationCore.Localization.Enums.TranslationKey.OverlayClocksVoiceModeTts],
            _ => L.Instance[JalbeDex.ApplicationCore.Localization.Enums.TranslationKey.OverlayClocksVoiceModeCustom]
        };

    /// <summary>
    /// The TTS and custom checks are mutually exclusive for the two current modes, so exactly one
    /// section of controls is visible per event.
    /// </summary>
    private bool IsTtsVisible(OverlayClockEventType eventType) =>
        GetVoiceMode(eventType) == OverlayClockVoiceMode.Tts;

    private bool IsCustomSoundVisible(OverlayClockEventType eventType) =>
        GetVoiceMode(eventType) == OverlayClockVoiceMode.Custom;

    private string GetDisplayedVoiceMode(OverlayClockEventType eventType) =>
        GetVoiceModeDisplayString(GetVoiceMode(eventType));

    /// <summary>
    /// Chooses the three property names tied to an event. An unknown event yields nulls, and the
    /// null checks below then raise nothing.
    /// </summary>
    private void NotifyEventDependentProperties(OverlayClockEventType eventType)
    {
        var (ttsProp, soundProp, voiceModeProp) = eventType switch
        {
            OverlayClockEventType.HourTransition => (
                nameof(IsTtsVisibleHourTransition),
                nameof(IsCustomSoundVisibleHourTransition),
                nameof(DisplayedVoiceModeHourTransition)),
            OverlayClockEventType.FiveMinTransition => (
                nameof(IsTtsVisibleFiveMinTransition),
                nameof(IsCustomSoundVisibleFiveMinTransition),
                nameof(DisplayedVoiceModeFiveMinTransition)),
            OverlayClockEventType.FourHourTransition => (
                nameof(IsTtsVisibleFourHourTransition),
                nameof(IsCustomSoundVisibleFourHourTransition),
                nameof(DisplayedVoiceModeFourHourTransition)),
            OverlayClockEventType.FiveMinBeforeFunding => (
                nameof(IsTtsVisibleFiveMinBeforeFunding),
                nameof(IsCustomSoundVisibleFiveMinBeforeFunding),
                nameof(DisplayedVoiceModeFiveMinBeforeFunding)),
            OverlayClockEventType.FifteenMinBeforeFunding => (
                nameof(IsTtsVisibleFifteenMinBeforeFunding),
                nameof(IsCustomSoundVisibleFifteenMinBeforeFunding),
                nameof(DisplayedVoiceModeFifteenMinBeforeFunding)),
            _ => (null, null, null)
        };

        if (ttsProp is not null)
            OnPropertyChanged(ttsProp);
        if (soundProp is not null)
            OnPropertyChanged(soundProp);
        if (voiceModeProp is not null)
            OnPropertyChanged(voiceModeProp);
    }

    /// <summary>
    /// Raw stored text; unknown events give an empty string, which GetEffectiveSpokenText turns
    /// into the matching default.
    /// </summary>
    private string GetSpokenText(OverlayClockEventType eventType) => eventType switch
    {
        OverlayClockEventType.HourTransition => GenericConfiguration.SpokenTextHourTransition,
        OverlayClockEventType.FiveMinTransition => GenericConfiguration.SpokenTextFiveMinTransition,
        OverlayClockEventType.FourHourTransition => GenericConfiguration.SpokenTextFourHourTransition,
        OverlayClockEventType.FiveMinBeforeFunding => GenericConfiguration.SpokenTextFiveMinBeforeFunding,
        OverlayClockEventType.FifteenMinBeforeFunding => GenericConfiguration.SpokenTextFifteenMinBeforeFunding,
        _ => string.Empty
    };

    private void SetSpokenText(OverlayClockEventType eventType, string? value)
    {
        // Null from the binding is stored as an empty string, so the configuration never receives
        // null; unknown event types change nothing.
        var text = value ?? string.Empty;
        switch (eventType)
        {
            case OverlayClockEventType.HourTransition:
                GenericConfiguration.SpokenTextHourTransition = text;
                break;
            case OverlayClockEventType.FiveMinTransition:
                GenericConfiguration.SpokenTextFiveMinTransition = text;
                break;
            case OverlayClockEventType.FourHourTransition:
                GenericConfiguration.SpokenTextFourHourTransition = text;
                break;
            case OverlayClockEventType.FiveMinBeforeFunding:
                GenericConfiguration.SpokenTextFiveMinBeforeFunding = text;
                break;
            case OverlayClockEventType.FifteenMinBeforeFunding:
                GenericConfiguration.SpokenTextFifteenMinBeforeFunding = text;
                break;
        }
    }

    /// <summary>
    /// Chooses the built-in phrase for an event in Russian when that is the current language,
    /// otherwise in English. The funding phrases carry a {0} format placeholder that is kept as is.
    /// </summary>
    private static string GetDefaultSpokenText(OverlayClockEventType eventType)
    {
        var isRussian = L.Instance.CurrentLanguage == JalbeDex.ApplicationCore.Localization.Enums.Language.Russian;
        return eventType switch
        {
            OverlayClockEventType.HourTransition =>
                isRussian ? "Переход часа" : "Hour transition",
            OverlayClockEventType.FiveMinTransition =>
                isRussian ? "Переход пяти минут" : "five-minute transition",
            OverlayClockEventType.FourHourTransition =>
                isRussian ? "Переход четырех часов" : "four-hour transition",
            OverlayClockEventType.FiveMinBeforeFunding =>
                isRussian ? "До фандинга пять минут, {0}" : "five minutes to funding, {0}",
            OverlayClockEventType.FifteenMinBeforeFunding =>
                isRussian ? "До фандинга пятнадцать минут, {0}" : "fifteen minutes to funding, {0}",
            _ => string.Empty
        };
    }

    private string GetEffectiveSpokenText(OverlayClockEventType eventType)
    {
        var configured = GetSpokenText(eventType);
        // Whitespace-only text counts as unset, so "  " for FiveMinTransition yields "five-minute
        // transition" in English.
        return string.IsNullOrWhiteSpace(configured) ? GetDefaultSpokenText(eventType) : configured;
    }

    /// <summary>
    /// Prefers the first voice whose locale starts with "ru-RU", ignoring case, and otherwise uses
    /// the first voice in the list. It returns the trimmed ShortName, or the trimmed Name when
    /// ShortName is blank. Any exception or an empty voice list yields an empty string.
    /// </summary>
    private static string GetDefaultTtsVoiceName()
    {
        try
        {
            var voices = OverlayClockSpeechService.GetFilteredVoices();
            if (voices is null || voices.Count == 0)
                return string.Empty;

            var list = voices.ToList();
            // The == true comparison treats a null locale as no match.
            var preferred = list.FirstOrDefault(v =>
                v.Locale?.StartsWith("ru-RU", StringComparison.OrdinalIgnoreCase) ==
                true);
            var voice = preferred ?? list.FirstOrDefault();

            return voice is null
                ? string.Empty
                : string.IsNullOrWhiteSpace(voice.ShortName)
                    ? voice.Name?.Trim() ?? string.Empty
                    : voice.ShortName.Trim();
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Builds the picker list from voice short names. Blank ones are dropped, the rest are trimmed
    /// and de-duplicated ignoring case (the first spelling wins), then sorted ignoring case. For
    /// example, "a" and " A " collapse to "a". Any exception gives an empty list.
    /// </summary>
    private static IReadOnlyList<string> LoadInstalledTtsVoices()
    {
        try
        {
            IReadOnlyList<eVoice> voices = OverlayClockSpeechService.GetFilteredVoices();
            if (voices is null || voices.Count == 0)
                return [];

            return voices
                .Select(v => v.ShortName)
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s!.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// Opens a file dialog limited to mp3 and wav by default and stores the chosen path for the
    /// given event.
    /// </summary>
    private void PickSoundFile(OverlayClockEventType eventType)
    {
        var dialog = new OpenFileDialog
        {
            Filter = "Sound files (*.mp3;*.wav)|*.mp3;*.wav|All files (*.*)|*.*"
        };

        // A cancelled dialog or an empty file name leaves the stored path unchanged.
        if (dialog.ShowDialog() != true || string.IsNullOrEmpty(dialog.FileName))
            return;

        switch (eventType)
        {
            case OverlayClockEventType.HourTransition:
                GenericConfiguration.SoundFilePathHourTransition = dialog.FileName;
                break;
            case OverlayClockEventType.FiveMinTransition:
                GenericConfiguration.SoundFilePathFiveMinTransition = dialog.FileName;
                break;
            case OverlayClockEventType.FourHourTransition:
                GenericConfiguration.SoundFilePathFourHourTransition = dialog.FileName;
                break;
            case OverlayClockEventType.FiveMinBeforeFunding:
                GenericConfiguration.SoundFilePathFiveMinBeforeFunding = dialog.FileName;
                break;
            case OverlayClockEventType.FifteenMinBeforeFunding:
                GenericConfiguration.SoundFilePathFifteenMinBeforeFunding = dialog.FileName;
                break;
        }
    }

    /// <summary>
    /// Preview playback for an event is entirely handled by the speech service.
    /// </summary>
    private void PlayPreview(OverlayClockEventType eventType) => _speechService.PlayPreview(eventType);

    private void PickTickSoundFile()
    {
        var dialog = new OpenFileDialog
        {
            Filter = "Sound files (*.mp3;*.wav)|*.mp3;*.wav|All files (*.*)|*.*"
        };

        // Stores the tick sound path only when a file was actually chosen; cancelling keeps the
        // previous path.
        if (dialog.ShowDialog() == true && !string.IsNullOrEmpty(dialog.FileName))
            GenericConfiguration.TickSoundFilePath = dialog.FileName;
    }

    private void PlayTickPreview() => _speechService.PlayTickPreview();

    /// <summary>
    /// Speaks the effective five-minute transition text as a sample of the current voice settings.
    /// </summary>
    private void PlayTtsExample()
    {
        var text = GetEffectiveSpokenText(OverlayClockEventType.FiveMinTransition);
        // Blank text is reported through an information notification instead of being passed to
        // the speech service.
        if (string.IsNullOrWhiteSpace(text))
        {
            NotificationManager.ShowNotification("TTS",
                L.Instance[JalbeDex.ApplicationCore.Localization.Enums.TranslationKey.OverlayClocksTtsExampleEmpty],
                NotificationType.Information);
            return;
        }

        _speechService.PlayTtsExample(text);
    }
}
