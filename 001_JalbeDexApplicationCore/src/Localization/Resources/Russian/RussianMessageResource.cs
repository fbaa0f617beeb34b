using JalbeDex.ApplicationCore.Localization.Enums;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Localization.Resources.Russian
{
	/// <summary>
	/// Russian message texts. The repository holds no separate message wording; every key's text is in
	/// RussianOtherResource, so this table is empty.
	/// </summary>
	public static class RussianMessageResource
	{
		public static Dictionary<TranslationKey, string> GetLocalizationTable() => new();
	}
}
