using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Resources.English;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Localization.Resources.Russian
{
	/// <summary>
	/// Russian texts. The repository holds no Russian wording, so the English texts stand until a
	/// translation is added.
	/// </summary>
	public static class RussianOtherResource
	{
		public static Dictionary<TranslationKey, string> GetLocalizationTable() => EnglishOtherResource.GetLocalizationTable();
	}
}
