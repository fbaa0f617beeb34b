using JalbeDex.ApplicationCore.Localization.Enums;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Localization.Resources.English
{
	/// <summary>
	/// English menu item texts. The repository holds no separate menu item wording; every key's text is in
	/// EnglishOtherResource, so this table is empty.
	/// </summary>
	public static class EnglishMenuItemResource
	{
		public static Dictionary<TranslationKey, string> GetLocalizationTable() => new();
	}
}
