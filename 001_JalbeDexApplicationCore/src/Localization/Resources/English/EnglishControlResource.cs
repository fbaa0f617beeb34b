using JalbeDex.ApplicationCore.Localization.Enums;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Localization.Resources.English
{
	/// <summary>
	/// English control texts. The repository holds no separate control wording; every key's text is in
	/// EnglishOtherResource, so this table is empty.
	/// </summary>
	public static class EnglishControlResource
	{
		public static Dictionary<TranslationKey, string> GetLocalizationTable() => new();
	}
}
