/*
 * Runs FluentValidation validators for a view model and keeps a property-name-to-message map that
 * views can read. Validate first clears CanExecute, then validates either one property's rule set
 * or all rule sets. It then updates a single entry or replaces the whole map, and raises a change
 * notification for ValidationErrors. CanExecute is set back to true only when every stored message
 * is null or empty.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Extensions;

namespace JalbeDex.Presentation.ViewModels.Base;

public abstract class ValidatableViewModelBase : ViewModelBase
{
    private bool _canExecute;

    public IDictionary<string, string> ValidationErrors { get; set; } = new Dictionary<string, string>();

    public ValidatableViewModelBase(ILogger<ValidatableViewModelBase> logger)
    {
        _logger = logger;
        _logger.LogInformation("Initialized ValidatableViewModelBase");
    }

    public bool CanExecute
    {
        get => _canExecute;
        set
        {
            _canExecute = value;
            _logger.LogInformation("Location: ValidatableViewModelBase - CanExecute changed.");
            OnPropertyChanged();
        }
    }

    public async Task Validate<T>(IValidator<T> validator, T obj, string propertyName = null)
    {
        _logger.LogInformation("Location: ValidatableViewModelBase - Start validation. Property name - {propertyName}", propertyName);
        // Clearing first means CanExecute reads false while validation is awaited, and stays false
        // when any error remains.
        CanExecute = false;
        var validationResult = await validator.ValidateAsync(obj, options =>
        {
            if (propertyName != null)
            {
                options.IncludeRuleSets(propertyName);
            }
            else
            {
                options.IncludeAllRuleSets();
            }
        });

        var dictionary = validationResult.ToErrorsDictionary(propertyName);
        _logger.LogInformation("Location: ValidatableViewModelBase - Validation finished.");

        if (propertyName != null)
        {
            dictionary.TryGetValue(propertyName, out var message);
            // A property with no error stores an empty string instead of removing its key. For
            // example, validating "Name" after a "Required" error was fixed sets that entry to "",
            // and entries for other properties are left as they were.
            ValidationErrors[propertyName] = message ?? string.Empty;
            _logger.LogInformation("Location: ValidatableViewModelBase - Putting error in the dictionary: {error}", ValidationErrors[propertyName]);
        }
        else
        {
            // Whole-model validation swaps in the dictionary built from this result, so earlier
            // per-property entries are replaced.
            ValidationErrors = dictionary;
            _logger.LogInformation("Location: ValidatableViewModelBase - Putting errors in the dictionary.");
        }

        OnPropertyChanged(nameof(ValidationErrors));

        // All over an empty map is true, so a model with no errors at all enables CanExecute.
        if (ValidationErrors.Values.All(string.IsNullOrEmpty))
        {
            _logger.LogInformation("Location: ValidatableViewModelBase - No validation error messages.");
            CanExecute = true;
        }
    }
}
