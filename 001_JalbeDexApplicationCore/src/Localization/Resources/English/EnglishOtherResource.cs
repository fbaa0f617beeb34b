using JalbeDex.ApplicationCore.Localization.Attributes;
using JalbeDex.ApplicationCore.Localization.Enums;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace JalbeDex.ApplicationCore.Localization.Resources.English
{
	/// <summary>
	/// English texts: the DefaultEnglishText wording of every translation key that carries one.
	/// A key without it is left out, so the localizer shows it as missing.
	/// </summary>
	public static class EnglishOtherResource
	{
		public static Dictionary<TranslationKey, string> GetLocalizationTable()
		{
			var table = new Dictionary<TranslationKey, string>();

			foreach (FieldInfo field in typeof(TranslationKey).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if (field.GetCustomAttribute<DefaultEnglishTextAttribute>() is { } text)
				{
					table[(TranslationKey)field.GetValue(null)!] = text.Text;
				}
			}

			return table;
		}
	}
}
