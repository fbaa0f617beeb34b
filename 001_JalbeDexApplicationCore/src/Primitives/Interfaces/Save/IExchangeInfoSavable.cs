/*
 * Restores saved currency pairs: fromSaved turns saved keys into pairs, and the set of available
 * exchanges is passed alongside; this does not extend the base interface.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using System;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IExchangeInfoSavable
{
    void LoadCurrencyPairs(Func<IList<CurrencyPairKey>, IList<CurrencyPair>> fromSaved, HashSet<CommonExchangeType> availableExchanges);
}
