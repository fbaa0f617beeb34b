using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Localization.Resources;
using JalbeDex.ApplicationCore.Localization.Resources.English;
using JalbeDex.ApplicationCore.Localization.Resources.Russian;
using JalbeDex.ApplicationCore.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace JalbeDex.ApplicationCore.Localization.Services
{
	/// <summary>
	/// Localization class for localize user interface
	/// </summary>
	public partial class L : NotifyPropertyChangedBase
	{
		/// <summary>
		/// Instance of localization class
		/// </summary>
		public static L Instance { get; } = new();

		/// <summary>
		/// Label of a slug (see <see cref="Slugs.T"/>). A slug carries its own label, the same in every language.
		/// </summary>
		public static string S(string slug) => slug;

		/// <summary>
		/// Current language
		/// </summary>
		public Language CurrentLanguage
		{
			// Reads and writes go through the base class helpers, so setting the language raises
			// the change notification for CurrentLanguage itself.
			get => GetProperty(ref language);
			set => SetProperty(ref language, value);
		}

		/// <summary>
		/// Event invoked when culture changed
		/// </summary>
		public event Action LocalizationChanged
		{
			// Lock-free subscribe: retries the combine until no other thread has swapped the
			// delegate in between, so concurrent subscribers are never lost.
			add
			{
				var subscription = changedCallback;
				Action snapshot;
				do
				{
					snapshot = subscription;
					var updated = (Action)Delegate.Combine(snapshot, value);
					subscription = System.Threading.Interlocked.CompareExchange(ref changedCallback, updated, snapshot);
				} while (!ReferenceEquals(subscription, snapshot));
			}
			// Same compare-and-swap loop as add; removing a handler that was never added leaves
			// the list unchanged.
			remove
			{
				var subscription = changedCallback;
				Action snapshot;
				do
				{
					snapshot = subscription;
					var updated = (Action)Delegate.Remove(snapshot, value);
					subscription = System.Threading.Interlocked.CompareExchange(ref changedCallback, updated, snapshot);
				} while (!ReferenceEquals(subscription, snapshot));
			}
		}

		// Localization Resource Table
		private readonly Dictionary<Language, Dictionary<TranslationKey, string>> localizationDataTable = new Dictionary<Language, Dictionary<TranslationKey, string>>
		{
			[Language.English] = EnglishControlResource.GetLocalizationTable()
							   .Concat(EnglishErrorResource.GetLocalizationTable())
							   .Concat(EnglishGridColumnResource.GetLocalizationTable())
							   .Concat(EnglishMenuItemResource.GetLocalizationTable())
							   .Concat(EnglishMessageResource.GetLocalizationTable())
							   .Concat(EnglishNotificationResource.GetLocalizationTable())
							   .Concat(EnglishOtherResource.GetLocalizationTable())
							   .Concat(EnglishPanelResource.GetLocalizationTable())
							   .Concat(EnglishSystemMessageResource.GetLocalizationTable())
							   .Concat(EnglishTitleResource.GetLocalizationTable())
							   .ToDictionary(kv => kv.Key, kv => kv.Value),
			[Language.Russian] = RussianControlResource.GetLocalizationTable()
							   .Concat(RussianErrorResource.GetLocalizationTable())
							   .Concat(RussianGridColumnResource.GetLocalizationTable())
							   .Concat(RussianMenuItemResource.GetLocalizationTable())
							   .Concat(RussianMessageResource.GetLocalizationTable())
							   .Concat(RussianNotificationResource.GetLocalizationTable())
							   .Concat(RussianOtherResource.GetLocalizationTable())
							   .Concat(RussianPanelResource.GetLocalizationTable())
							   .Concat(RussianSystemMessageResource.GetLocalizationTable())
							   .Concat(RussianTitleResource.GetLocalizationTable())
							   .ToDictionary(kv => kv.Key, kv => kv.Value),
		};

		/// <summary>
		/// The language must be set before notifying, because bound getters read the indexer, which
		/// looks up CurrentLanguage at read time.
		/// </summary>
		public void ChangeCurrentLanguage(Language language)
		{
			CurrentLanguage = language;

			// The shared instance is notified first; other views are refreshed through the
			// LocalizationChanged subscribers afterwards.
			var properties = GetType().GetProperties();

			foreach (PropertyInfo p in properties)
			{
				// Only string-returning properties with a getter can be localized text; anything
				// else is skipped.
				if (p.GetMethod?.ReturnParameter.ParameterType != typeof(string)) // If the getter isn't exist or the return value isn't a string, skip it
				{
					continue;
				}

				// The attribute is looked up with inherit set to false, so a property marked only
				// on a base declaration is not notified.
				if (p.GetCustomAttribute(typeof(LocalizedPropertyAttribute), false) is not LocalizedPropertyAttribute) // If the property is bound to localization, otherwise skip it
				{
					continue;
				}

				// Notify  if the property is changed
				OnPropertyChanged(p.Name);
			}

			// Notify elements and mark localization as updated
			changedCallback?.Invoke();
		}

		/// <summary>
		/// Translate string by key and args localized string
		/// </summary>
		/// <param name="key">Translation key</param>
		/// <returns>The localization string if exist, besides key</returns>
		public string this[TranslationKey key] => localizationDataTable.TryGetValue(CurrentLanguage, out var values) &&
												  values.TryGetValue(key, out var value) ? value : $"[{key}";
	}
}
