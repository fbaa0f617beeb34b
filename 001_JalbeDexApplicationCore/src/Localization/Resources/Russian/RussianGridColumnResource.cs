using JalbeDex.ApplicationCore.Localization.Enums;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Localization.Resources.Russian
{
	/// <summary>
	/// Russian grid column texts. The repository holds no separate grid column wording; every key's text is in
	/// RussianOtherResource, so this table is empty.
	/// </summary>
	public static class RussianGridColumnResource
	{
		public static Dictionary<TranslationKey, string> GetLocalizationTable() => new();
	}
}
