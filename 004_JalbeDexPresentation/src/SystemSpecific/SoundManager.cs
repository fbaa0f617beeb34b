/*
 * Plays one configured sound per SoundType, either as an audio file through NAudio or as
 * text-to-speech handed to the overlay clock speech service, and saves and loads these settings.
 * TTS audio is synthesized in the background into a per-type cache, debounced so rapid edits lead
 * to one synthesis, and PlaySound uses a cached MP3 only while its text and voice match the
 * current settings. Model property changes flow through OnSoundPropertyChanged, which schedules
 * resynthesis and raises ConfigurationAreaChanged so the owner can save; that wiring starts only
 * after InitConfigurationAreaChanged is called. Load and Save map the models to and from
 * SoundsConfigurationDTO.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using NAudio;
using NAudio.Wave;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Sounds;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Sounds;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.Presentation.SystemSpecific
{
    public class SoundManager : ISoundManager, ISoundConfigurationSavable
    {
        /// <summary>
        /// Delay before a scheduled synthesis starts; a new request for the same sound within this
        /// window cancels the pending one, so typing a phrase produces one synthesis rather than
        /// one per keystroke.
        /// </summary>
        private static readonly TimeSpan TtsRegenDebounce = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Only changes to these property names raise ConfigurationAreaChanged; other property
        /// changes on a model do not signal a save.
        /// </summary>
        private static readonly HashSet<string> SaveTriggeringSoundProperties = new(StringComparer.Ordinal)
        {
            nameof(SoundConfigurationModel.VoiceMode),
            nameof(SoundConfigurationModel.TtsText),
            nameof(SoundConfigurationModel.CustomSoundPath),
            nameof(SoundConfigurationModel.Volume),
        };

        /// <summary>
        /// Changes to these trigger resynthesis; text is tracked through EffectiveTtsText, the
        /// value actually spoken, rather than TtsText.
        /// </summary>
        private static readonly HashSet<string> TtsCacheInvalidatingProperties = new(StringComparer.Ordinal)
        {
            nameof(SoundConfigurationModel.VoiceMode),
            nameof(SoundConfigurationModel.EffectiveTtsText),
        };

        /// <summary>
        /// At most one live player per sound type; starting a sound replaces and stops the previous
        /// player for that type.
        /// </summary>
        private readonly ConcurrentDictionary<SoundType, WaveOutEvent> _players = new();

        /// <summary>
        /// Latest synthesized MP3 per sound type, stored with the text and voice it was made from
        /// so PlaySound can tell whether it is stale.
        /// </summary>
        private readonly ConcurrentDictionary<SoundType, TtsCacheEntry> _ttsCache = new();

        /// <summary>
        /// Pending synthesis token per sound type; this is a plain Dictionary, so every access goes
        /// through _ttsRegenLock.
        /// </summary>
        private readonly Dictionary<SoundType, CancellationTokenSource> _ttsRegenCts = new();
        private readonly object _ttsRegenLock = new();

        private ILogger<SoundManager> _logger;

        private readonly Lazy<OverlayClockSpeechService> _speechService;

        /// <summary>
        /// Built once in the constructor from SoundModels; PlaySound, Load and AddCustomSound find
        /// models only through this map.
        /// </summary>
        private readonly FrozenDictionary<SoundType, SoundConfigurationModel> _soundsDictionary;

        private string _ttsVoiceName = string.Empty;

        public string TtsVoiceName
        {
            get => _ttsVoiceName;
            // Null becomes empty and an ordinal-equal value is ignored, so neither a save nor a
            // resynthesis happens. Otherwise the change is reported for saving and every TTS sound
            // is rescheduled, because cached audio was made with the old voice. A whitespace-only
            // name counts as a change from empty here, though both mean no specific voice (null)
            // when synthesizing.
            set
            {
                var normalized = value ?? string.Empty;
                if (string.Equals(_ttsVoiceName, normalized, StringComparison.Ordinal))
                    return;

                _ttsVoiceName = normalized;
                ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
                ScheduleTtsRegenerationForAll();
            }
        }

        /// <summary>
        /// Replaced in the constructor by the default set; its order is the order in which Save
        /// writes the sounds.
        /// </summary>
        public EnhancedObservableCollection<SoundConfigurationModel> SoundModels { get; } = new();

        /// <summary>
        /// Session sounds have no default file, so in Custom mode they stay silent until a
        /// custom path is set.
        /// </summary>
        private static List<SoundConfigurationModel> GetDefaultSounds(ISoundManager soundManager) =>
        [
            new SoundConfigurationModel(soundManager)
            {
                SoundType = SoundType.SignalLevel,
                DefaultSoundPath = Path.Combine("Sounds", "signal_level.mp3"),
                Volume = 80
            },
            new SoundConfigurationModel(soundManager)
            {
                SoundType = SoundType.OrderFilled,
                DefaultSoundPath = Path.Combine("Sounds", "filled_order.mp3"),
                Volume = 50
            },
            new SoundConfigurationModel(soundManager)
            {
                SoundType = SoundType.Notification,
                DefaultSoundPath = Path.Combine("Sounds", "notification.mp3"),
                Volume = 50
            },
            new SoundConfigurationModel(soundManager)
            {
                SoundType = SoundType.NotificationError,
                DefaultSoundPath = Path.Combine("Sounds", "filled_order.mp3"),
                Volume = 50
            },
            new SoundConfigurationModel(soundManager)
            {
                SoundType = SoundType.NotificationSuccess,
                DefaultSoundPath = Path.Combine("Sounds", "filled_order.mp3"),
                Volume = 50
            },
            new SoundConfigurationModel(soundManager)
            {
                SoundType = SoundType.AsianSessionOpen,
                Volume = 50
            },
            new SoundConfigurationModel(soundManager)
            {
                SoundType = SoundType.AsianSessionClose,
                Volume = 50
            },
            new SoundConfigurationModel(soundManager)
            {
                SoundType = SoundType.EuropeanSessionOpen,
                Volume = 50
            },
            new SoundConfigurationModel(soundManager)
            {
                SoundType = SoundType.EuropeanSessionClose,
                Volume = 50
            },
            new SoundConfigurationModel(soundManager)
            {
                SoundType = SoundType.AmericanSessionOpen,
                Volume = 50
            },
            new SoundConfigurationModel(soundManager)
            {
                SoundType = SoundType.AmericanSessionClose,
                Volume = 50
            }
        ];

        public SoundManager(ILogger<SoundManager> logger, Lazy<OverlayClockSpeechService> speechService)
        {
            _logger = logger;
            _speechService = speechService;
            // The defaults receive this manager, and the map is keyed by SoundType, so each type
            // may appear only once in the defaults or ToDictionary throws.
            SoundModels = new EnhancedObservableCollection<SoundConfigurationModel>(GetDefaultSounds(this));
            _soundsDictionary = SoundModels.ToDictionary(soundModel => soundModel.SoundType, soundModel => soundModel)
                .ToFrozenDictionary();
        }

        public void PlaySound(SoundType soundType)
        {
            // Unknown sound types are ignored without error.
            if (_soundsDictionary.TryGetValue(soundType, out var soundConfiguration) is false)
                return;

            // TTS mode takes precedence: for a TTS sound the file paths are not consulted at all.
            if (soundConfiguration.VoiceMode == OverlayClockVoiceMode.Tts)
            {
                var text = soundConfiguration.EffectiveTtsText;
                // A blank or whitespace voice name becomes null, which is compared as empty
                // against the cache and passed on as no specific voice.
                var voice = string.IsNullOrWhiteSpace(TtsVoiceName) ? null : TtsVoiceName.Trim();

                byte[]? mp3 = null;
                // A cache hit needs both text and voice to match exactly; e.g. an entry made with
                // voice null still matches when TtsVoiceName is "  ", because both compare as
                // empty.
                if (_ttsCache.TryGetValue(soundType, out var entry) &&
                    string.Equals(entry.Text, text, StringComparison.Ordinal) &&
                    string.Equals(entry.Voice ?? string.Empty, voice ?? string.Empty, StringComparison.Ordinal))
                {
                    mp3 = entry.Mp3Bytes;
                }
                else
                {
                    // On a miss, mp3 stays null for this play and a background synthesis is
                    // scheduled, so a later play with the same settings can use cached audio.
                    ScheduleTtsRegeneration(soundConfiguration);
                }

                try
                {
                    // Speech failures are logged as warnings and do not reach the caller.
                    _speechService.Value.EnqueuePlainTts(text, voice, mp3, soundConfiguration.Volume, true);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "TTS playback failed for {SoundType}", soundType);
                }

                return;
            }

            string path;
            // The custom file wins only while it still exists on disk; otherwise the default file
            // is tried, and session sounds, which have no default, play nothing.
            if (soundConfiguration.CustomSoundPath is not null && File.Exists(soundConfiguration.CustomSoundPath))
            {
                path = soundConfiguration.CustomSoundPath;
            }
            else if (!string.IsNullOrEmpty(soundConfiguration.DefaultSoundPath) &&
                     File.Exists(soundConfiguration.DefaultSoundPath))
            {
                path = soundConfiguration.DefaultSoundPath;
            }
            else
            {
                return;
            }

            // WaveOut.DeviceCount counts audio output devices; with none, the play is skipped with
            // a warning instead of creating a player.
            if (WaveOut.DeviceCount == 0)
            {
                _logger.LogWarning("No sound players available - skipping sound play");
                return;
            }

            AudioFileReader? reader = null;
            try
            {
                reader = new AudioFileReader(path);
                var newPlayer = new WaveOutEvent();
                newPlayer.Init(reader);
                // Captured per player so each PlaybackStopped handler disposes the reader that
                // player was initialized with.
                var playbackReader = reader;
                newPlayer.PlaybackStopped += (_, _) => playbackReader.Dispose();
                // Volume is kept as 0 to 100 while NAudio takes 0.0 to 1.0; e.g. 80 becomes 0.8f.
                newPlayer.Volume = soundConfiguration.Volume / 100.0f;

                // Replacing an existing player stops and disposes it first, so two plays of the
                // same type do not overlap; errors while tearing the old player down are ignored
                // so the new sound still starts.
                _players.AddOrUpdate(
                    soundType,
                    _ => newPlayer,
                    (_, existingPlayer) =>
                    {
                        try
                        {
                            existingPlayer.Stop();
                            existingPlayer.Dispose();
                        }
                        catch (Exception)
                        {
                            // ignored
                        }

                        return newPlayer;
                    });

                newPlayer.Play();
            }
            catch (MmException ex)
            {
                // Only MmException is caught here; the reader is disposed directly because no
                // playback of it will raise PlaybackStopped.
                reader?.Dispose();
                _logger.LogError(ex, ex.Message);
            }
        }

        /// <inheritdoc />
        public void AddCustomSound(SoundType soundType, string filePath)
        {
            // Nonexistent files and unknown types are ignored without error; setting the path does
            // not change VoiceMode, so a TTS sound keeps speaking.
            if (File.Exists(filePath) is false)
                return;

            if (_soundsDictionary.TryGetValue(soundType, out var model) is false)
                return;

            model.CustomSoundPath = filePath;
        }

        public void SetVolume(SoundType soundType, float volume)
        {
            // Affects only a player that already exists for the type; the model's Volume is
            // untouched, so the next PlaySound uses the model value again.
            if (_players.TryGetValue(soundType, out var player))
            {
                player.Volume = volume / 100.0f;
            }
        }

        public void Reset()
        {
            // Every sound is set to volume 80, Custom mode, no custom path and empty text.
            foreach (var soundModel in SoundModels)
            {
                soundModel.CustomSoundPath = null;
                soundModel.Volume = 80;
                soundModel.VoiceMode = OverlayClockVoiceMode.Custom;
                soundModel.TtsText = string.Empty;
            }

            TtsVoiceName = string.Empty;
            // Drops audio synthesized for the old settings; with every sound now in Custom mode,
            // the voice reset above schedules no synthesis.
            _ttsCache.Clear();
        }

        private void ScheduleTtsRegenerationForAll()
        {
            foreach (var soundModel in SoundModels)
                ScheduleTtsRegeneration(soundModel);
        }

        private void ScheduleTtsRegeneration(SoundConfigurationModel model)
        {
            // Non-TTS sounds never synthesize; an existing cache entry is left in place and reused
            // only if it still matches when the sound is back in TTS mode.
            if (model.VoiceMode != OverlayClockVoiceMode.Tts)
                return;

            var soundType = model.SoundType;
            var text = model.EffectiveTtsText;
            var voice = string.IsNullOrWhiteSpace(TtsVoiceName) ? null : TtsVoiceName.Trim();

            // Blank text has nothing to speak, so any cached audio for this type is dropped
            // instead of synthesizing.
            if (string.IsNullOrWhiteSpace(text))
            {
                _ttsCache.TryRemove(soundType, out _);
                return;
            }

            CancellationTokenSource regenCts;
            // Cancelling the previous token restarts the debounce, so only the last request within
            // 500 ms reaches synthesis; exceptions from Cancel are swallowed so scheduling always
            // proceeds.
            lock (_ttsRegenLock)
            {
                if (_ttsRegenCts.TryGetValue(soundType, out var prev))
                {
                    try
                    {
                        prev.Cancel();
                    }
                    catch
                    {
                    }
                }

                regenCts = new CancellationTokenSource();
                _ttsRegenCts[soundType] = regenCts;
            }

            // Fire-and-forget: the task handles its own exceptions, and text and voice are
            // captured now so later edits do not change what this run synthesizes.
            _ = RunTtsRegenerationAsync(soundType, text, voice, regenCts.Token);
        }

        private async Task RunTtsRegenerationAsync(
            SoundType soundType,
            string text,
            string? voice,
            CancellationToken token)
        {
            try
            {
                // Cancellation during the delay throws OperationCanceledException, caught below,
                // so a superseded request ends quietly.
                await Task.Delay(TtsRegenDebounce, token).ConfigureAwait(false);

                var bytes = await EdgeTtsSpeechHelper.SynthesizeMp3Async(text, voice, logger: _logger, token: token)
                    .ConfigureAwait(false);

                // A request cancelled during synthesis, or a synthesis that returned nothing, does
                // not store its result, so a superseded run does not replace a newer entry.
                if (token.IsCancellationRequested || bytes is null)
                    return;

                _ttsCache[soundType] = new TtsCacheEntry(text, voice, bytes);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Failures are only logged at debug level; PlaySound keeps passing null audio and
                // scheduling again on the next play.
                _logger.LogDebug(ex, "TTS pre-cache failed for {SoundType}", soundType);
            }
        }

        private sealed record TtsCacheEntry(string Text, string? Voice, byte[] Mp3Bytes);

        /// <summary>
        /// Subscribes to each model's PropertyChanged; until this runs, model edits neither
        /// schedule resynthesis nor signal a save.
        /// </summary>
        public void InitConfigurationAreaChanged()
        {
            foreach (var soundModel in SoundModels)
                soundModel.PropertyChanged += OnSoundPropertyChanged;
        }

        private void OnSoundPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is null)
                return;

            // Checked before the save filter, because EffectiveTtsText is not among the
            // save-triggering properties.
            if (sender is SoundConfigurationModel model && TtsCacheInvalidatingProperties.Contains(e.PropertyName))
                ScheduleTtsRegeneration(model);

            if (!SaveTriggeringSoundProperties.Contains(e.PropertyName))
                return;

            ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
        }

        public void Load(SoundsConfigurationDTO dto)
        {
            // Setting the voice first schedules syntheses with the old per-sound values; the final
            // ScheduleTtsRegenerationForAll reschedules with the loaded ones, and the debounce
            // cancels the earlier requests.
            TtsVoiceName = dto.TtsVoiceName ?? string.Empty;

            foreach (var soundDto in dto.Sounds)
            {
                // DTO entries whose type has no model are skipped, and models absent from the DTO
                // keep their current values.
                if (_soundsDictionary.TryGetValue(soundDto.SoundType, out var model))
                {
                    model.CustomSoundPath = soundDto.CustomPath;
                    model.Volume = soundDto.Volume;
                    model.VoiceMode = soundDto.VoiceMode;
                    model.TtsText = soundDto.TtsText ?? string.Empty;
                }
            }

            ScheduleTtsRegenerationForAll();
        }

        /// <summary>
        /// Writes one entry per model in SoundModels order, storing TtsText as entered rather than
        /// EffectiveTtsText.
        /// </summary>
        public SoundsConfigurationDTO Save() => new()
        {
            TtsVoiceName = TtsVoiceName,
            Sounds = SoundModels.Select(model => new SoundDTO
            {
                CustomPath = model.CustomSoundPath,
                SoundType = model.SoundType,
                Volume = model.Volume,
                VoiceMode = model.VoiceMode,
                TtsText = model.TtsText
            }).ToList()
        };

        public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;

        public SavableConfigurationType ConfigurationAreaType { get; } = SavableConfigurationType.Sounds;
    }
}
