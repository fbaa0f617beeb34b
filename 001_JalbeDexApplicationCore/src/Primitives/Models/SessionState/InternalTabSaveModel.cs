/*
 * Describes one saved internal tab: its own Guid, the parent it belongs to, an optional related
 * content Guid, and the pair, exchange lock, link, interval, content type and trading panel state
 * to restore. Clone builds a copy under new identities.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.ApplicationCore.Primitives.Models.SessionState;

public class InternalTabSaveModel
{
    public Guid Guid { get; set; }
    public Guid? ContentRelatedGuid { get; set; }
    public Guid ParentGuid { get; set; }

    public CurrencyPairBase CurrencyPair { get; set; }
    public CommonExchangeType? LockedExchange { get; set; }

    public LinkType LinkType { get; set; }
    public Interval Interval { get; set; }

    public InternalTabContentType InternalTabContentType { get; set; }
    public InternalTabType InternalTabType { get; set; }
    public PairSearchStateSaveModel? PairSearchState { get; set; }
    public bool IsTradingPanelOpen { get; set; }

    /// <summary>
    /// Generates a fresh Guid for the tab; the parameterless constructor leaves Guid as Guid.Empty.
    /// </summary>
    public InternalTabSaveModel(Guid parentGuid)
    {
        ParentGuid = parentGuid;
        Guid = System.Guid.NewGuid();
    }

    public InternalTabSaveModel() { }

    /// <summary>
    /// Takes Guid, ParentGuid and ContentRelatedGuid from the arguments and every other property
    /// from source, so a copy can sit under a different parent.
    /// </summary>
    public static InternalTabSaveModel Clone(InternalTabSaveModel source, Guid guid, Guid parentGuid, Guid? contentRelatedGuid)
    {
        return new InternalTabSaveModel
        {
            Guid = guid,
            ParentGuid = parentGuid,
            ContentRelatedGuid = contentRelatedGuid,
            CurrencyPair = source.CurrencyPair,
            LockedExchange = source.LockedExchange,
            LinkType = source.LinkType,
            Interval = source.Interval,
            InternalTabContentType = source.InternalTabContentType,
            InternalTabType = source.InternalTabType,
            PairSearchState = source.PairSearchState,
            IsTradingPanelOpen = source.IsTradingPanelOpen
        };
    }
}
