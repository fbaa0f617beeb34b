using System;

namespace JalbeDex.ApplicationCore.Localization.Attributes
{
	/// <summary>
	/// Default English tooltip of a translation key, given apart from its DefaultEnglishText.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class DefaultEnglishTooltipAttribute : Attribute
	{
		public DefaultEnglishTooltipAttribute(string tooltip)
		{
			Tooltip = tooltip;
		}

		public string Tooltip { get; }
	}
}
