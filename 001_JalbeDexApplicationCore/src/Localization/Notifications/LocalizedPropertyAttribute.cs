using System;

namespace JalbeDex.ApplicationCore.Localization.Notifications
{
	/// <summary>
	/// Localized attribute binding for indicate localization aware properties
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class LocalizedPropertyAttribute : Attribute
	{

	}
}
