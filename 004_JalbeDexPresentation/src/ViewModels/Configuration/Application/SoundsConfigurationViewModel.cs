/*
 * Backs the sound settings area. It shows the sound manager's models grouped into general, trading
 * and session sets, lets each sound be played or replaced with a file, and selects the
 * text-to-speech voice. The groups are filters over the shared Sounds collection keyed by sound
 * type, so a model whose type is in none of the sets appears in no group. Voice names are loaded
 * once at construction, along with a fallback default shown when no voice is stored. Both voice
 * properties write to the sound manager and raise notifications for all three voice-related
 * properties, keeping the bindings in step.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Edge_tts_sharp.Model;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Sounds;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Sounds;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.ViewModels.Configuration.Base;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application;

public class SoundsConfigurationViewModel : BaseConfigurationAreaViewModel
{
    /// <summary>
    /// These sets decide which group each SoundType appears in. A type must be in one of them to be
    /// shown in any group.
    /// </summary>
    private static readonly HashSet<SoundType> GeneralSoundTypes = new()
    {
        SoundType.NotificationError,
        SoundType.Notification
    };

    private static readonly HashSet<SoundType> TradingSoundTypes = new()
    {
        SoundType.PositionOpened,
        SoundType.StopLossOrTakeProfitTriggered,
        SoundType.PositionClosed
    };

    private static readonly HashSet<SoundType> SessionSoundTypes = new()
    {
        SoundType.AsianSessionOpen,
        SoundType.AsianSessionClose,
        SoundType.EuropeanSessionOpen,
        SoundType.EuropeanSessionClose,
        SoundType.AmericanSessionOpen,
        SoundType.AmericanSessionClose
    };

    private readonly string _defaultTtsVoiceName;
    private readonly ISoundManager _soundManager;
    private readonly OverlayClockSpeechService _speechService;

    public SoundsConfigurationViewModel(AppConfiguration appConfiguration,
        IHandlingNotificationManager notificationManager,
        ISoundManager soundManager, OverlayClockSpeechService speechService) : base(appConfiguration,
        notificationManager)
    {
        _soundManager = soundManager;
        _speechService = speechService;
        // The voice list is loaded before the default name. Each queries the speech service
        // separately and swallows any exception, yielding an empty result.
        InstalledTtsVoiceNames = LoadInstalledTtsVoices();
        _defaultTtsVoiceName = GetDefaultTtsVoiceName();
        BrowseCustomSoundCommand =
            new RelayCommand<(string, SoundConfigurationModel)>(BrowseCustomSound);
        PlaySoundCommand = new RelayCommand<SoundConfigurationModel>(PlaySound);
        PickSoundFileCommand = new RelayCommand<SoundConfigurationModel>(PickSoundFile);
        PlayTtsExampleCommand = new RelayCommand(PlayTtsExample);
    }

    public ObservableCollection<SoundConfigurationModel> Sounds => _soundManager.SoundModels;

    /// <summary>
    /// The groups are evaluated again on each enumeration, so they reflect the current Sounds
    /// contents. No change notification is raised for them here.
    /// </summary>
    public IEnumerable<SoundConfigurationModel> GeneralSounds =>
        Sounds.Where(s => GeneralSoundTypes.Contains(s.SoundType));

    public IEnumerable<SoundConfigurationModel> TradingSounds =>
        Sounds.Where(s => TradingSoundTypes.Contains(s.SoundType));

    public IEnumerable<SoundConfigurationModel> SessionSounds =>
        Sounds.Where(s => SessionSoundTypes.Contains(s.SoundType));

    public IReadOnlyList<string> InstalledTtsVoiceNames { get; }

    /// <summary>
    /// Falls back to the computed default when the stored name is null or whitespace. The default
    /// is empty when no voices could be loaded.
    /// </summary>
    public string DisplayedTtsVoiceName =>
        !string.IsNullOrWhiteSpace(_soundManager.TtsVoiceName)
            ? _soundManager.TtsVoiceName
            : _defaultTtsVoiceName;

    /// <summary>
    /// The getter returns the installed name matching the stored one, ignoring case. It returns
    /// null when the stored name is not in the list, which covers an empty stored name.
    /// </summary>
    public string? SelectedTtsVoiceName
    {
        get => InstalledTtsVoiceNames.FirstOrDefault(v =>
            string.Equals(v, _soundManager.TtsVoiceName, StringComparison.OrdinalIgnoreCase));
        set
        {
            // A null selection is ignored, so clearing the selection does not erase the stored
            // voice.
            if (value == null)
                return;
            _soundManager.TtsVoiceName = value;
            OnPropertyChanged(nameof(SelectedTtsVoiceName));
            OnPropertyChanged(nameof(TtsVoiceName));
            OnPropertyChanged(nameof(DisplayedTtsVoiceName));
        }
    }

    public string TtsVoiceName
    {
        get => _soundManager.TtsVoiceName;
        set
        {
            // Null is normalized to empty. An identical value returns early without notifications.
            // The comparison is case-sensitive, so a change in case alone is still written.
            var normalized = value ?? string.Empty;
            if (string.Equals(_soundManager.TtsVoiceName, normalized, StringComparison.Ordinal))
                return;
            _soundManager.TtsVoiceName = normalized;
            OnPropertyChanged(nameof(TtsVoiceName));
            OnPropertyChanged(nameof(SelectedTtsVoiceName));
            OnPropertyChanged(nameof(DisplayedTtsVoiceName));
        }
    }

    public ICommand BrowseCustomSoundCommand { get; }
    public ICommand PlaySoundCommand { get; }
    public ICommand PickSoundFileCommand { get; }
    public ICommand PlayTtsExampleCommand { get; }

    /// <summary>
    /// The path must be non-empty and point to an existing file, otherwise nothing is added.
    /// </summary>
    private void BrowseCustomSound((string? FilePath, SoundConfigurationModel SoundModel) args)
    {
        var filePath = args.FilePath;
        var soundModel = args.SoundModel;
        if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            _soundManager.AddCustomSound(soundModel.SoundType, filePath);
    }

    private void PlaySound(SoundConfigurationModel? sound)
    {
        if (sound == null)
            return;
        _soundManager.PlaySound(sound.SoundType);
    }

    private void PickSoundFile(SoundConfigurationModel? sound)
    {
        if (sound == null)
            return;
        // Offers mp3 and wav files, with an all-files option. A cancelled dialog or an empty file
        // name leaves the sound unchanged.
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = "Sound files (*.mp3;*.wav)|*.mp3;*.wav|All files (*.*)|*.*"
        };
        if (dialog.ShowDialog() != true || string.IsNullOrEmpty(dialog.FileName))
            return;
        _soundManager.AddCustomSound(sound.SoundType, dialog.FileName);
    }

    private void PlayTtsExample()
    {
        // The sample sentence is Russian when the interface language is Russian and English
        // otherwise. A blank stored voice is passed as null rather than as an empty name, and a
        // set one is trimmed.
        var sampleText = L.Instance.CurrentLanguage == ApplicationCore.Localization.Enums.Language.Russian
            ? "Тест озвучки оповещений"
            : "Sound notifications voice test";
        var voiceName = string.IsNullOrWhiteSpace(_soundManager.TtsVoiceName)
            ? null
            : _soundManager.TtsVoiceName.Trim();
        _speechService.PlayPlainTtsPreview(sampleText, voiceName);
    }

    private static string GetDefaultTtsVoiceName()
    {
        try
        {
            // Prefers the first voice whose locale starts with ru-RU, and otherwise takes the
            // first voice. Its short name is used, falling back to the full name when the short
            // name is blank.
            var voices = OverlayClockSpeechService.GetFilteredVoices();
            if (voices == null || voices.Count == 0)
                return string.Empty;
            var list = voices.ToList();
            var ru = list.FirstOrDefault(v =>
                v.Locale?.StartsWith("ru-RU", StringComparison.OrdinalIgnoreCase) == true);
            var pick = ru ?? list.FirstOrDefault();
            if (pick == null)
                return string.Empty;
            return string.IsNullOrWhiteSpace(pick.ShortName)
                ? pick.Name?.Trim() ?? string.Empty
                : pick.ShortName.Trim();
        }
        catch
        {
            // Any failure while querying voices yields an empty default instead of an exception
            // thrown from the constructor.
            return string.Empty;
        }
    }

    private static IReadOnlyList<string> LoadInstalledTtsVoices()
    {
        try
        {
            var voices = OverlayClockSpeechService.GetFilteredVoices();
            if (voices == null || voices.Count == 0)
                return Array.Empty<string>();
            // Keeps only non-blank short names, then trims, deduplicates and sorts them ignoring
            // case. So " X " and "x" become one entry.
            return voices.Select(v => v.ShortName)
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
}
