/*
 * Saves the pair search text and the applied filter tags. Both start as empty values, so a new
 * instance has no null values.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.SessionState;

using JalbeDex.ApplicationCore.Primitives.Enums.Application;

public class PairSearchStateSaveModel
{
    private string currencyPairSearch = string.Empty;
    private List<PairSearchFilterTag> appliedFilters = new();

    public string CurrencyPairSearch
    {
        get => currencyPairSearch;
        set => currencyPairSearch = value;
    }

    public List<PairSearchFilterTag> AppliedFilters
    {
        get => appliedFilters;
        set => appliedFilters = value;
    }
}
