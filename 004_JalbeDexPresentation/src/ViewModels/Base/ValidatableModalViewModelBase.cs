using FluentValidation;
using FluentValidation.Results;
using JalbeDex.ApplicationCore.Extensions;

namespace JalbeDex.Presentation.ViewModels.Base;

public class ValidatableModalViewModelBase : ViewModelBase
{
    private string _error;

    public string Error
    {
        get => _error;
        set
        {
            if (_error != value)
            {
                _error = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Returns true only when Error ends up null or empty. Without a property name, Error is set
    /// to the first error of the whole model, so the result reflects the whole model.
    /// </summary>
    protected async Task<bool> Validate<TValidator, TModel>(TValidator validator, TModel model,
        string propertyName = null) where TValidator : IValidator<TModel>
    {
        var validationResult = await validator.ValidateAsync(model, options =>
        {
            if (propertyName != null)
            {
                // Rule sets are looked up by the property name, so validators must name each rule
                // set after the property it checks.
                options.IncludeRuleSets(propertyName);
            }
            else
            {
                options.IncludeAllRuleSets();
            }
        });

        var dictionary = validationResult.ToErrorsDictionary(propertyName);
        if (propertyName != null)
        {
            dictionary.TryGetValue(propertyName, out var value);
            // A property with no entry sets Error to null, which clears any earlier message.
            Error = value;
        }
        else
        {
            Error = validationResult.Errors.FirstOrDefault()?.ErrorMessage;
        }

        if (string.IsNullOrEmpty(Error))
        {
            return true;
        }

        return false;
    }
}
