/*
 * Tells a FluentValidation validator whether propertyName is the property stored under
 * Constants.ValidationProperty in the root context data.
 */
using FluentValidation;

namespace JalbeDex.ApplicationCore.Extensions
{
	public static class AbstractValidationExtensions
	{
		public static bool IsFieldToValidate<T>(this AbstractValidator<T> abstractValidator,
												T viewModel,
												string propertyName,
												ValidationContext<T> validationContext)
		{
			validationContext.RootContextData.TryGetValue(Constants.ValidationProperty, out object? value);

			// A missing or non-string entry yields null here.
			return value as string == propertyName;
		}
	}
}
