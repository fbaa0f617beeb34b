using JalbeDex.ApplicationCore.Localization.Enums;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Localization.Resources.Russian
{
	/// <summary>
	/// Russian title texts. The repository holds no separate title wording; every key's text is in
	/// RussianOtherResource, so this table is empty.
	/// </summary>
	public static class RussianTitleResource
	{
		public static Dictionary<TranslationKey, string> GetLocalizationTable() => new();
	}
}
