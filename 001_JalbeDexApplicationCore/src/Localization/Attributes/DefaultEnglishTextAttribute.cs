using System;

namespace JalbeDex.ApplicationCore.Localization.Attributes
{
	/// <summary>
	/// Default English wording of a translation key, and optionally its default tooltip.
	/// The English resource table is built from these attributes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class DefaultEnglishTextAttribute : Attribute
	{
		public DefaultEnglishTextAttribute(string text, string? tooltip = null)
		{
			Text = text;
			Tooltip = tooltip;
		}

		public string Text { get; }

		public string? Tooltip { get; }
	}
}
