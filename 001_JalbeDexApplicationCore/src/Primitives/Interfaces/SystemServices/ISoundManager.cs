/*
 * Sound service that is itself a savable sound configuration. It plays a sound per SoundType, sets
 * a custom file or volume per type, and exposes observable sound models and a TTS voice name. It
 * adds Reset, which ISoundConfigurationSavable lacks.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Sounds;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Sounds;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;

public interface ISoundManager : ISoundConfigurationSavable
{
    void PlaySound(SoundType soundType);
    void AddCustomSound(SoundType soundType, string filePath);
    void SetVolume(SoundType soundType, float volume);
    EnhancedObservableCollection<SoundConfigurationModel> SoundModels { get; }
    string TtsVoiceName { get; set; }
    void Reset();
}
