using FluentValidation.Results;

namespace JalbeDex.ApplicationCore.Extensions;

public static class ValidationResultExtensions
{
    public static IDictionary<string, string> ToErrorsDictionary(
        this ValidationResult result,
        string? propertyName)
    {
        // Duplicate property names make ToDictionary throw, so a property with two failures fails
        // here rather than keeping one message.
        return propertyName is null
            ? result.Errors
                .ToDictionary(
                    x => x.PropertyName,
                    x => x.ErrorMessage)
            : result.Errors
                .Where(x => x.PropertyName == propertyName)
                .ToDictionary(
                    x => x.PropertyName,
                    x => x.ErrorMessage);
    }
}
