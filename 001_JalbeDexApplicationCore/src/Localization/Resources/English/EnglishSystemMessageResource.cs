using JalbeDex.ApplicationCore.Localization.Enums;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Localization.Resources.English
{
	/// <summary>
	/// English system message texts. The repository holds no separate system message wording; every key's text is in
	/// EnglishOtherResource, so this table is empty.
	/// </summary>
	public static class EnglishSystemMessageResource
	{
		public static Dictionary<TranslationKey, string> GetLocalizationTable() => new();
	}
}
