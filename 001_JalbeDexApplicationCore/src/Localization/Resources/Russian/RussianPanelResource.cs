using JalbeDex.ApplicationCore.Localization.Enums;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Localization.Resources.Russian
{
	/// <summary>
	/// Russian panel texts. The repository holds no separate panel wording; every key's text is in
	/// RussianOtherResource, so this table is empty.
	/// </summary>
	public static class RussianPanelResource
	{
		public static Dictionary<TranslationKey, string> GetLocalizationTable() => new();
	}
}
