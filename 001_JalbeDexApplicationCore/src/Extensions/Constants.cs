namespace JalbeDex.ApplicationCore.Extensions
{
	public static class Constants
	{
		/// <summary>
		/// Key of the validation root context entry that names the one property to validate.
		/// </summary>
		public const string ValidationProperty = nameof(ValidationProperty);
	}
}
