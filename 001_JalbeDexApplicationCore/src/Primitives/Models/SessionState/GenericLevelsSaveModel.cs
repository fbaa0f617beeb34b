/*
 * Saved drawing levels for one symbol on one exchange and market type; Levels has no initializer
 * and stays null until assigned.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;

namespace JalbeDex.ApplicationCore.Primitives.Models.SessionState;

public class GenericLevelsSaveModel
{
    public string Symbol { get; set; }
    public CommonExchangeType ExchangeType { get; set; }
    public MarketType MarketType { get; set; }
    public List<GenericLevel> Levels { get; set; }
}
