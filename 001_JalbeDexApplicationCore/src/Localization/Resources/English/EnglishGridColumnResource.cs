using JalbeDex.ApplicationCore.Localization.Enums;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Localization.Resources.English
{
	/// <summary>
	/// English grid column texts. The repository holds no separate grid column wording; every key's text is in
	/// EnglishOtherResource, so this table is empty.
	/// </summary>
	public static class EnglishGridColumnResource
	{
		public static Dictionary<TranslationKey, string> GetLocalizationTable() => new();
	}
}
