using JalbeDex.ApplicationCore.Localization.Enums;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Localization.Resources.English
{
	/// <summary>
	/// English error texts. The repository holds no separate error wording; every key's text is in
	/// EnglishOtherResource, so this table is empty.
	/// </summary>
	public static class EnglishErrorResource
	{
		public static Dictionary<TranslationKey, string> GetLocalizationTable() => new();
	}
}
