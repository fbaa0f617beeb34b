using JalbeDex.ApplicationCore.Localization.Enums;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Localization.Resources.Russian
{
	/// <summary>
	/// Russian error texts. The repository holds no separate error wording; every key's text is in
	/// RussianOtherResource, so this table is empty.
	/// </summary>
	public static class RussianErrorResource
	{
		public static Dictionary<TranslationKey, string> GetLocalizationTable() => new();
	}
}
