using JalbeDex.ApplicationCore.Localization.Enums;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Localization.Resources.Russian
{
	/// <summary>
	/// Russian menu item texts. The repository holds no separate menu item wording; every key's text is in
	/// RussianOtherResource, so this table is empty.
	/// </summary>
	public static class RussianMenuItemResource
	{
		public static Dictionary<TranslationKey, string> GetLocalizationTable() => new();
	}
}
