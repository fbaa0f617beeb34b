/*
 * Maps FluentValidation failures to a dictionary from property name to one error message. It
 * covers every property, or only the named one when propertyName is given.
 */
using FluentValidation.Results;

namespace JalbeDex.ApplicationCore.Extensions;

public static class ValidationResultExtensions
{
    /// <summary>
    /// With a name given, the result has at most one entry; if nothing matches, it is empty.
    /// </summary>
    public static IDictionary<string, string> ToErrorsDictionary(
        this ValidationResult result,
        string? propertyName)
    {
        // A property with several failures keeps its first message.
        return propertyName is null
            ? result.Errors
                .GroupBy(x => x.PropertyName)
                .ToDictionary(
                    x => x.Key,
                    x => x.First().ErrorMessage)
            : result.Errors
                .Where(x => x.PropertyName == propertyName)
                .GroupBy(x => x.PropertyName)
                .ToDictionary(
                    x => x.Key,
                    x => x.First().ErrorMessage);
    }
}
