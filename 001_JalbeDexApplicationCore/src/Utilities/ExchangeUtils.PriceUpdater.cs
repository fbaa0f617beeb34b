using System;
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Utilities;

public static partial class ExchangeUtils
{
    /// <summary>
    /// Exchanges whose prices (and funding) the price updater follows. No narrower list exists, so every exchange is listed.
    /// </summary>
    public static IReadOnlySet<CommonExchangeType> PriceUpdaterSupportedExchanges { get; } =
        new HashSet<CommonExchangeType>(Enum.GetValues<CommonExchangeType>());
}
