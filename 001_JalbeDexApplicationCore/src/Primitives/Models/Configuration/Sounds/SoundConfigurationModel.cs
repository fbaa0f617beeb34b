/*
 * Holds the settings for one sound event: its type, its custom and default file paths, its
 * playback volume, and whether it is voiced by text-to-speech or by a custom sound. A Volume
 * change goes straight to the sound manager for this sound type before the change is announced.
 * The model listens to its own PropertyChanged, so a VoiceMode change also raises the visibility
 * flags and the mode label. It also listens for localization changes, so the spoken default text
 * is read again in the new language.
 */
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Sounds;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using System.ComponentModel;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Sounds;

public class SoundConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
	private readonly ISoundManager soundManager;

	/// <summary>
	/// Starts at 80; the constructor does not send this value to the sound manager, and only later
	/// changes through the Volume setter reach it.
	/// </summary>
	private int volume = 80;

	private OverlayClockVoiceMode voiceMode = OverlayClockVoiceMode.Custom;

	private string ttsText = string.Empty;

	/// <summary>
	/// A static, shared list of the two choices, with Tts first.
	/// </summary>
	private static readonly IReadOnlyList<OverlayClockVoiceMode> voiceModes = [OverlayClockVoiceMode.Tts, OverlayClockVoiceMode.Custom];

	public static IReadOnlyList<OverlayClockVoiceMode> VoiceModes => voiceModes;

	/// <summary>
	/// Looked up through the name map and the localizer each time it is read.
	/// </summary>
	public string SoundName => L[TranslationKeyMapper.SoundNames[SoundType]];

	/// <summary>
	/// Because SoundType is required and init-only, every instance sets it once at creation, so
	/// Volume and the default text always refer to the same sound.
	/// </summary>
	public required SoundType SoundType { get; init; }

	/// <summary>
	/// null! only silences the nullable warning; the path stays null until it is assigned.
	/// </summary>
	public string CustomSoundPath
	{
		get;
		set => SetProperty(ref field, value);
	} = null!;

	public string DefaultSoundPath
	{
		get;
		init;
	} = null!;

	public int Volume
	{
		get => volume;
		set
		{
			// An equal value returns early, so the sound manager is not called and no change is
			// raised; setting 80 on a new instance does nothing.
			if (volume == value)
				return;

			volume = value;
			// The sound manager is updated before listeners are told, so handlers reacting to
			// Volume see the new level already applied.
			soundManager.SetVolume(SoundType, value);
			OnPropertyChanged(nameof(Volume));
		}
	}

	public OverlayClockVoiceMode VoiceMode
	{
		get => voiceMode;
		set => SetProperty(ref voiceMode, value);
	}

	public bool IsTtsVisible => VoiceMode == OverlayClockVoiceMode.Tts;

	public bool IsCustomSoundVisible => VoiceMode == OverlayClockVoiceMode.Custom;

	/// <summary>
	/// Every mode other than Tts shows the Custom label.
	/// </summary>
	public string DisplayedVoiceMode => VoiceMode switch
	{
		OverlayClockVoiceMode.Tts => L[TranslationKey.OverlayClocksVoiceModeTts],
		_ => L[TranslationKey.OverlayClocksVoiceModeCustom],
	};

	public string TtsText
	{
		get => ttsText;
		set
		{
			// null is stored as empty, so TtsText is never null; EffectiveTtsText is raised on
			// every set, whether or not the text changed.
			SetProperty(ref ttsText, value ?? string.Empty);
			OnPropertyChanged(nameof(EffectiveTtsText));
		}
	}

	/// <summary>
	/// Возвращает реальный текст для озвучки этого события. Если <see cref="TtsText"/>
	/// пуст или состоит из пробелов, возвращается локализованный текст по умолчанию,
	/// соответствующий текущему языку интерфейса.
	/// </summary>
	public string EffectiveTtsText
	{
		// Text with any non-space character is returned as stored, including its surrounding
		// spaces.
		get => string.IsNullOrWhiteSpace(ttsText) ? GetDefaultTtsText(SoundType) : ttsText;
		// Writing the effective text stores it as custom text, so assigning the shown default back
		// turns it into a custom value that no longer follows language changes.
		set => TtsText = value ?? string.Empty;
	}

	private static string GetDefaultTtsText(SoundType soundType)
	{
		// Only Russian selects the Russian lines; every other language gets English.
		var isRussian = L.Instance.CurrentLanguage == Localization.Enums.Language.Russian;

		// A sound type without a case here returns an empty string, so with no custom text its
		// effective text is empty.
		return soundType switch
		{
			SoundType.SignalLevel => isRussian
				? "Мы получили сигнал. Фея превратим его в заработок. Все будет хорошо. Проверьте окно и загляните в шаги."
				: "We've got a signal. The fairy will turn it into income. All will be well. Check the window and peek into the steps.",

			SoundType.OrderFilled => isRussian
				? "Фея усмехнулась — потраченные деньги оправдались, все хорошо."
				: "The fairy smirked — the money spent has paid off, all is well.",

			SoundType.Notification => isRussian
				? "Все хорошо. Фея ушла в TikTok записывать танцевальный тренд."
				: "All is well. The fairy went to TikTok to record the dance trend.",

			SoundType.PositionOpened => isRussian
				? "Трейд прошел, фея дала добро. Закрывайте глаза и страдайте от бессонницы."
				: "The trade went through, the fairy approved. Close your eyes and suffer from insomnia.",

			SoundType.PositionClosed => isRussian
				? "Фея считает монеты. Все хорошо, пора выкрасить волосы."
				: "The fairy counts the coins. All good, time to dye your hair.",

			SoundType.AsianSessionOpen => isRussian
				? "Азиаты проснулись — фея убежала ловить падающий словарь."
				: "Asians are awake — the fairy ran to catch a falling dictionary.",

			SoundType.EuropeanSessionOpen => isRussian
				? "Европа проспала, американцы убежали в бургерную — фея в спа."
				: "Europe overslept, americans ran to the burger joint — fairy went to spa.",

			SoundType.AmericanSessionOpen => isRussian
				? "Америка включила ворота небесных врат. Закрывайте глаза, развлекайтесь."
				: "America opened the gates of heaven. Close your eyes and have fun.",

			SoundType.AsianSessionClose => isRussian
				? "Азия успокоилась и спит, пока Европа работает."
				: "Asia calmed down and sleeps while Europe works.",

			SoundType.EuropeanSessionClose => isRussian
				? "Европа ушла на перекур, но и они проснутся и опять зальют рынок."
				: "Europe went for a smoke break, but they will wake up and flood the market again.",

			SoundType.AmericanSessionClose => isRussian
				? "Америка спит, а американцы перешли на смену."
				: "America is asleep, and americans have switched to the night shift.",

			_ => string.Empty,
		};
	}

	public SoundConfigurationModel(ISoundManager soundManager)
	{
		this.soundManager = soundManager;

		// The model subscribes to its own event, which lets any change path, including
		// SetProperty, trigger the derived notifications below.
		PropertyChanged += OnModelPropertyChanged;
		// Needed because the default spoken text depends on the current language.
		L.LocalizationChanged += OnLocalizationChanged;
	}

	private void OnModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// Only VoiceMode has derived properties; other property names are ignored here.
		if (e.PropertyName == nameof(VoiceMode))
		{
			OnPropertyChanged(nameof(IsTtsVisible));
			OnPropertyChanged(nameof(IsCustomSoundVisible));
			OnPropertyChanged(nameof(DisplayedVoiceMode));
		}
	}

	/// <summary>
	/// Only EffectiveTtsText is raised, because stored custom text does not depend on the language.
	/// </summary>
	private void OnLocalizationChanged() => OnPropertyChanged(nameof(EffectiveTtsText));
}
