/*
 * Holds the watchlist presets and a fixed set of pair groups, and converts them to and from a
 * WatchlistPairsConfigurationDTO. Load maps each preset DTO to a WatchlistModel through
 * MapToModel, refills WatchlistModels in place, and then gives each matching group its saved pairs
 * as CurrencyPairKey values in LoadedCurrencyPairs. Save goes the other way: it writes each filter
 * threshold only when its enabled flag is set, and stores each group's available and unavailable
 * pairs together in one list. The group collection is readonly and is filled once in the
 * constructor, so Load can only match saved groups against the group types that exist in that
 * collection. Reset passes the call on to every preset model.
 */
using System.Runtime.InteropServices;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Configurations.Watchlist;

/// <summary>
/// Reports itself as the WatchlistPresets savable area and keeps both the presets and the groups
/// that Load fills and Save reads.
/// </summary>
public class WatchlistModelsConfiguration : IWatchlistPresetsConfigurationSavable
{
    private readonly WatchlistGenericConfiguration _watchlistGenericConfiguration;
    private readonly CreatePaywallAccessCoordinator _createPaywallAccessCoordinator;
    
    /// <summary>
    /// The public setter lets callers swap the whole collection. Load clears and refills whichever
    /// instance is current, so it does not replace it, and handlers bound to that instance keep
    /// getting its notifications.
    /// </summary>
    private EnhancedObservableCollection<WatchlistModel> _watchlistModels = [];
    public EnhancedObservableCollection<WatchlistModel> WatchlistModels
    {
        get => _watchlistModels;
        set => _watchlistModels = value;
    }
    
    /// <summary>
    /// Holds one group per WatchlistGroupType value, and each group's Watchlist points back to this
    /// instance.
    /// </summary>
    private readonly EnhancedObservableCollection<WatchlistGroupModel> _watchlistGroupModels = [];
    public EnhancedObservableCollection<WatchlistGroupModel> WatchlistGroupModels => _watchlistGroupModels;

    public WatchlistModelsConfiguration(WatchlistGenericConfiguration watchlistGenericConfiguration, CreatePaywallAccessCoordinator createPaywallAccessCoordinator)
    {
        _watchlistGenericConfiguration = watchlistGenericConfiguration;
        _createPaywallAccessCoordinator = createPaywallAccessCoordinator;
        
        // Enum.GetValues returns every defined value, so an enum with four members gives four
        // groups. These are the only targets that Load can match saved groups against by Type.
        var values = Enum.GetValues<WatchlistGroupType>();
        foreach (var value in values)
        {
            WatchlistGroupModels.Add(new WatchlistGroupModel{Type = value, Watchlist = this});
        }
    }
    
    /// <summary>
    /// Takes the pair out of every group, so it can then sit in one group only.
    /// </summary>
    public Task RemoveCurrencyPairFromGroup(CurrencyPair currencyPair)
    {
        // The loop does not stop at the first group that held the pair, so every group gets the
        // Remove call.
        foreach (var group in WatchlistGroupModels)
        {
            group.Remove(currencyPair);
        }

        // The method does no asynchronous work, so the returned task is already complete.
        return Task.CompletedTask;
    }

    #region Configuration Area Info
    /// <summary>
    /// This area type is fixed, and ConfigurationAreaType exposes it to the save machinery.
    /// </summary>
    private readonly SavableConfigurationType _configurationAreaType = SavableConfigurationType.WatchlistPresets;
    public SavableConfigurationType ConfigurationAreaType => _configurationAreaType;
    public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;
    public void InitConfigurationAreaChanged(){}
    #endregion Configuration Area Info

    public void Load(WatchlistPairsConfigurationDTO dto)
    {
        // A null preset list counts as empty, so Load then only clears the current models.
        var presets = dto.Presets ?? [];
        // ToList runs every mapping before Clear. If mapping a preset throws, the existing models
        // stay as they were.
        var models = presets.Select(preset => MapToModel(preset, _watchlistGenericConfiguration, _createPaywallAccessCoordinator)).ToList();
        
        // The batch is added as one Reset notification, so bound views refresh once instead of
        // once per preset. Earlier models are cleared first, so loading twice does not append a
        // second copy.
        WatchlistModels.Clear();
        WatchlistModels.AddRange(models, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);

        foreach (var groupDto in dto.Groups)
        {
            // A saved group whose type matches no group here is skipped. If two saved entries
            // share a type, the later one overwrites the earlier.
            var group = WatchlistGroupModels.FirstOrDefault(g => g.Type == groupDto.GroupType);
            if (group != null)
            {
                // Groups that have no entry in the DTO keep their previous LoadedCurrencyPairs,
                // because nothing resets them here.
                group.LoadedCurrencyPairs = ConvertPairsFromDTOs(groupDto.WatchlistPairs);
            }
        }
    }

    public WatchlistPairsConfigurationDTO Save(IEnumerable<CommonExchangeType> unavailableExchanges)
    {
        // Each threshold is saved as null when its flag is off. MapToModel only enables a filter
        // when both the flag and the value are present, so a disabled filter comes back disabled
        // and keeps no stored value.
        return new WatchlistPairsConfigurationDTO
        {
            Presets = WatchlistModels.Select(x => new WatchlistPresetDTO()
            {
                Guid = x.Id,
                PresetName = x.Title,
                BannedWatchlistPairs = ConvertPairsToDTOs(x.LoadedBannedCurrencyPairs),
                EnabledCurrencyPairsSets = x.EnabledExchangeAndMarketTypeKeys.Select(x => new WatchlistPairsSetDTO
                {
                    ExchangeType = x.ExchangeType,
                    MarketType = x.MarketType,
                }).ToList(),
                FilteringCurrencyPairsSets = x.FilteringExchangeAndMarketTypeKeys.Select(x => new WatchlistPairsSetDTO
                {
                    ExchangeType = x.ExchangeType,
                    MarketType = x.MarketType,
                }).ToList(),
                WatchlistEnabledColumns = x.Columns.ToList(),
                WatchlistFilteringMode = x.WatchlistFilteringMode,
                WatchlistFilters = new WatchlistFiltersDTO()
                {
                    PriceThresholdEnabled = x.PriceThresholdEnabled,
                    PriceThreshold = x.PriceThresholdEnabled ? x.PriceThreshold : null,
                    
                    Volume24hThresholdEnabled = x.Volume24hThresholdEnabled,
                    Volume24hThreshold = x.Volume24hThresholdEnabled ? x.Volume24hThreshold : null,
                    
                    NatrThresholdEnabled = x.NatrThresholdEnabled,
                    NatrThreshold = x.NatrThresholdEnabled ? x.NatrThreshold : null,
                    
                    BtcCorrelationThresholdEnabled = x.BtcCorrelationThresholdEnabled,
                    BtcCorrelationThreshold = x.BtcCorrelationThresholdEnabled ? x.BtcCorrelationThreshold : null,
                    
                    RelativeVolumeThresholdEnabled = x.RelativeVolumeThresholdEnabled,
                    RelativeVolumeThreshold = x.RelativeVolumeThresholdEnabled ? x.RelativeVolumeThreshold : null,
                    
                    MinChangePercent1hEnabled = x.MinChangePercent1hEnabled,
                    MinChangePercent1h = x.MinChangePercent1hEnabled ? x.MinChangePercent1h : null,
                    
                    MinChangePercent4hEnabled = x.MinChangePercent4hEnabled,
                    MinChangePercent4h = x.MinChangePercent4hEnabled ? x.MinChangePercent4h : null,
                    
                    MinChangePercent24hEnabled = x.MinChangePercent24hEnabled,
                    MinChangePercent24h = x.MinChangePercent24hEnabled ? x.MinChangePercent24h : null,
                    
                    VolatilityThresholdEnabled = x.VolatilityThresholdEnabled,
                    VolatilityThreshold = x.VolatilityThresholdEnabled ? x.VolatilityThreshold : null,
                    
                    VolatilityExpandThresholdEnabled = x.VolatilityExpandThresholdEnabled,
                    VolatilityExpandThreshold = x.VolatilityExpandThresholdEnabled ? x.VolatilityExpandThreshold : null,
                    
                    ImpulsePercentThresholdEnabled = x.ImpulsePercentThresholdEnabled,
                    ImpulsePercentThreshold = x.ImpulsePercentThresholdEnabled ? x.ImpulsePercentThreshold : null,
                    
                    Trades5mThresholdEnabled = x.Trades5mThresholdEnabled,
                    Trades5mThreshold = x.Trades5mThresholdEnabled ? x.Trades5mThreshold : null,
                    
                    Trades1hThresholdEnabled = x.Trades1hThresholdEnabled,
                    Trades1hThreshold = x.Trades1hThresholdEnabled ? x.Trades1hThreshold : null,

                    Trades4hThresholdEnabled = x.Trades4hThresholdEnabled,
                    Trades4hThreshold = x.Trades4hThresholdEnabled ? x.Trades4hThreshold : null,

                    Trades24hThresholdEnabled = x.Trades24hThresholdEnabled,
                    Trades24hThreshold = x.Trades24hThresholdEnabled ? x.Trades24hThreshold : null,
                    
                    VolumeExpandThresholdEnabled = x.VolumeExpandThresholdEnabled,
                    VolumeExpandThreshold = x.VolumeExpandThresholdEnabled ? x.VolumeExpandThreshold : null,
                    
                    FundingThresholdEnabled = x.FundingThresholdEnabled,
                    FundingThreshold = x.FundingThresholdEnabled ? x.FundingThreshold : null
                },
                SortByFlagEnabled = x.IsSortByFlagEnabled,
            }).ToList(),
            Groups = WatchlistGroupModels.Select(x =>
            {
                // The available and unavailable pairs of a group are stored as a single list,
                // available first. Load later reads that whole list back into LoadedCurrencyPairs
                // without splitting it.
                var listDTO = ConvertPairsToDTOs(x.CurrencyPairs);
                var listDTOUnavailable = ConvertPairsToDTOs(x.UnavailableCurrencyPairs);
                var count = listDTO.Count + listDTOUnavailable.Count;
                var resultList = new List<WatchlistPairDTO>(count);
                // SetCount raises the list's Count to the full size so that AsSpan covers every
                // slot. Without it the span would be empty and the Slice calls below would throw.
                CollectionsMarshal.SetCount(resultList, count);
                var span = CollectionsMarshal.AsSpan(resultList);

                var offset = 0;

                var sourceSpan1 = CollectionsMarshal.AsSpan(listDTO); 
                // With three available and two unavailable pairs, count is five: this copy fills
                // slots 0 to 2 and offset becomes 3.
                sourceSpan1.CopyTo(span.Slice(offset, sourceSpan1.Length));
                offset += sourceSpan1.Length;

                var sourceSpan2 = CollectionsMarshal.AsSpan(listDTOUnavailable);
                // Continuing the example, the two unavailable pairs go into slots 3 and 4, which
                // fills the list exactly.
                sourceSpan2.CopyTo(span.Slice(offset, sourceSpan2.Length));
                offset += sourceSpan2.Length;
                
                return new WatchlistGroupDTO
                {
                    GroupType = x.Type,
                    WatchlistPairs = resultList
                };
            }).ToList()
        };
    }

    /// <summary>
    /// Only the preset models are reset. The collection keeps the same models, and the groups and
    /// their pairs are left alone.
    /// </summary>
    public void Reset()
    {
        foreach (var model in WatchlistModels)
        {
            model.Reset();
        }
    }

    #region Helpers

    /// <summary>
    /// The symbol is lowercased with invariant culture on load, so a saved "ABCUSD" becomes
    /// "abcusd". Save writes symbols unchanged.
    /// </summary>
    private static CurrencyPairKey ConvertPair(WatchlistPairDTO dto)
    {
        return new CurrencyPairKey(dto.Symbol.ToLowerInvariant(), dto.ExchangeType, dto.MarketType);
    }

    /// <summary>
    /// Each ConvertPair overload handles a different element type, and the method group picks the
    /// one that matches the list it is given.
    /// </summary>
    private static List<CurrencyPairKey> ConvertPairsFromDTOs(IEnumerable<WatchlistPairDTO> list)
    {
        return list.Select(ConvertPair).ToList();
    }
    
    private static WatchlistPairDTO ConvertPair(CurrencyPair model)
    {
        return new WatchlistPairDTO
        {
            Symbol = model.Symbol,
            ExchangeType = model.ExchangeType,
            MarketType = model.MarketType
        };
    }

    /// <summary>
    /// This overload is for live CurrencyPair collections, such as a group's CurrencyPairs and
    /// UnavailableCurrencyPairs in Save.
    /// </summary>
    private static List<WatchlistPairDTO> ConvertPairsToDTOs(IEnumerable<CurrencyPair> list)
    {
        return list.Select(ConvertPair).ToList();
    }
    
    private static WatchlistPairDTO ConvertPair(CurrencyPairKey item)
    {
        return new WatchlistPairDTO
        {
            Symbol = item.Symbol,
            ExchangeType = item.ExchangeType,
            MarketType = item.MarketType
        };
    }

    /// <summary>
    /// A null key list gives an empty DTO list, so a preset with no loaded banned pairs still saves
    /// an empty list.
    /// </summary>
    private static List<WatchlistPairDTO> ConvertPairsToDTOs(IEnumerable<CurrencyPairKey>? listDTO)
    {
        return listDTO?.Select(ConvertPair).ToList() ?? [];
    }

    /// <summary>
    /// Turns a saved exchange and market set into the key type used by the preset's enabled and
    /// filtering key collections.
    /// </summary>
    private static ExchangeAndMarketTypeKey ConvertExchangeAndMarketTypeKey(WatchlistPairsSetDTO dto)
    {
        return new ExchangeAndMarketTypeKey(dto.ExchangeType, dto.MarketType);
    }

    /// <summary>
    /// The configuration objects are passed in explicitly because the method is static. Load passes
    /// its own fields when mapping each preset.
    /// </summary>
    private static WatchlistModel MapToModel(WatchlistPresetDTO presetDTO, WatchlistGenericConfiguration _watchlistGenericConfiguration, CreatePaywallAccessCoordinator createPaywallAccessCoordinator)
    {
        // Filtering mode and columns go to the constructor. The other fields are set afterwards,
        // and null banned pairs or null set lists become empty collections.
        var result = new WatchlistModel(_watchlistGenericConfiguration, presetDTO.WatchlistFilteringMode, presetDTO.WatchlistEnabledColumns, createPaywallAccessCoordinator)
        {
            Id = presetDTO.Guid,
            Title = presetDTO.PresetName,
            LoadedBannedCurrencyPairs = presetDTO.BannedWatchlistPairs != null ? ConvertPairsFromDTOs(presetDTO.BannedWatchlistPairs) : [],
            EnabledExchangeAndMarketTypeKeys = [..presetDTO.EnabledCurrencyPairsSets?.Select(ConvertExchangeAndMarketTypeKey) ?? []],
            FilteringExchangeAndMarketTypeKeys = [..presetDTO.FilteringCurrencyPairsSets?.Select(ConvertExchangeAndMarketTypeKey) ?? []],
            IsSortByFlagEnabled = presetDTO.SortByFlagEnabled,
        };

        // Presets saved without a filters block return here with the model's constructor defaults,
        // and SyncEnabledFilters is not called on this path.
        if (presetDTO.WatchlistFilters is null)
            return result;
        
        // Each filter block follows the same rule. A filter is switched on only if its flag is
        // true and its threshold has a value. A flag of true with a null threshold leaves the
        // model's default untouched.
        if (presetDTO.WatchlistFilters.PriceThresholdEnabled)
        {
            if (presetDTO.WatchlistFilters.PriceThreshold.HasValue)
            {
                result.PriceThresholdEnabled = true;
                result.PriceThreshold = presetDTO.WatchlistFilters.PriceThreshold.Value;
            }
        }
        
        if (presetDTO.WatchlistFilters.Volume24hThresholdEnabled)
        {
            if (presetDTO.WatchlistFilters.Volume24hThreshold.HasValue)
            {
                result.Volume24hThresholdEnabled = true;
                result.Volume24hThreshold = presetDTO.WatchlistFilters.Volume24hThreshold.Value;
            }
        }

        // Same rule as the price filter: a true flag with no stored threshold does not enable this
        // filter.
        if (presetDTO.WatchlistFilters.NatrThresholdEnabled)
        {
            if (presetDTO.WatchlistFilters.NatrThreshold.HasValue)
            {
                result.NatrThresholdEnabled = true;
                result.NatrThreshold = presetDTO.WatchlistFilters.NatrThreshold.Value;
            }
        }

        if (presetDTO.WatchlistFilters.BtcCorrelationThresholdEnabled)
        {
            if (presetDTO.WatchlistFilters.BtcCorrelationThreshold.HasValue)
            {
                result.BtcCorrelationThresholdEnabled = true;
                result.BtcCorrelationThreshold = presetDTO.WatchlistFilters.BtcCorrelationThreshold.Value;
            }
        }
        
        if (presetDTO.WatchlistFilters.RelativeVolumeThresholdEnabled)
        {
            if (presetDTO.WatchlistFilters.RelativeVolumeThreshold.HasValue)
            {
                result.RelativeVolumeThresholdEnabled = true;
                result.RelativeVolumeThreshold = presetDTO.WatchlistFilters.RelativeVolumeThreshold.Value;
            }
        }
        
        // The 1h, 4h and 24h change filters are restored separately, so enabling one does not
        // affect the others.
        if (presetDTO.WatchlistFilters.MinChangePercent1hEnabled)
        {
            if (presetDTO.WatchlistFilters.MinChangePercent1h.HasValue)
            {
                result.MinChangePercent1hEnabled = true;
                result.MinChangePercent1h = presetDTO.WatchlistFilters.MinChangePercent1h.Value;
            }
        }
        
        if (presetDTO.WatchlistFilters.MinChangePercent4hEnabled)
        {
            if (presetDTO.WatchlistFilters.MinChangePercent4h.HasValue)
            {
                result.MinChangePercent4hEnabled = true;
                result.MinChangePercent4h = presetDTO.WatchlistFilters.MinChangePercent4h.Value;
            }
        }
        
        if (presetDTO.WatchlistFilters.MinChangePercent24hEnabled)
        {
            if (presetDTO.WatchlistFilters.MinChangePercent24h.HasValue)
            {
                result.MinChangePercent24hEnabled = true;
                result.MinChangePercent24h = presetDTO.WatchlistFilters.MinChangePercent24h.Value;
            }
        }
        
        if (presetDTO.WatchlistFilters.VolatilityThresholdEnabled)
        {
            if (presetDTO.WatchlistFilters.VolatilityThreshold.HasValue)
            {
                result.VolatilityThresholdEnabled = true;
                result.VolatilityThreshold = presetDTO.WatchlistFilters.VolatilityThreshold.Value;
            }
        }
        
        if (presetDTO.WatchlistFilters.VolatilityExpandThresholdEnabled)
        {
            if (presetDTO.WatchlistFilters.VolatilityExpandThreshold.HasValue)
            {
                result.VolatilityExpandThresholdEnabled = true;
                result.VolatilityExpandThreshold = presetDTO.WatchlistFilters.VolatilityExpandThreshold.Value;
            }
        }
        
        if (presetDTO.WatchlistFilters.ImpulsePercentThresholdEnabled)
        {
            if (presetDTO.WatchlistFilters.ImpulsePercentThreshold.HasValue)
            {
                result.ImpulsePercentThresholdEnabled = true;
                result.ImpulsePercentThreshold = presetDTO.WatchlistFilters.ImpulsePercentThreshold.Value;
            }
        }
        
        // The trade count filters for 5m, 1h, 4h and 24h are each restored under the same
        // flag-and-value rule.
        if (presetDTO.WatchlistFilters.Trades5mThresholdEnabled)
        {
            if (presetDTO.WatchlistFilters.Trades5mThreshold.HasValue)
            {
                result.Trades5mThresholdEnabled = true;
                result.Trades5mThreshold = presetDTO.WatchlistFilters.Trades5mThreshold.Value;
            }
        }
        
        if (presetDTO.WatchlistFilters.Trades1hThresholdEnabled)
        {
            if (presetDTO.WatchlistFilters.Trades1hThreshold.HasValue)
            {
                result.Trades1hThresholdEnabled = true;
                result.Trades1hThreshold = presetDTO.WatchlistFilters.Trades1hThreshold.Value;
            }
        }
        
        if (presetDTO.WatchlistFilters.Trades4hThresholdEnabled)
        {
            if (presetDTO.WatchlistFilters.Trades4hThreshold.HasValue)
            {
                result.Trades4hThresholdEnabled = true;
                result.Trades4hThreshold = presetDTO.WatchlistFilters.Trades4hThreshold.Value;
            }
        }
        
        if (presetDTO.WatchlistFilters.Trades24hThresholdEnabled)
        {
            if (presetDTO.WatchlistFilters.Trades24hThreshold.HasValue)
            {
                result.Trades24hThresholdEnabled = true;
                result.Trades24hThreshold = presetDTO.WatchlistFilters.Trades24hThreshold.Value;
            }
        }
        
        if (presetDTO.WatchlistFilters.VolumeExpandThresholdEnabled)
        {
            if (presetDTO.WatchlistFilters.VolumeExpandThreshold.HasValue)
            {
                result.VolumeExpandThresholdEnabled = true;
                result.VolumeExpandThreshold = presetDTO.WatchlistFilters.VolumeExpandThreshold.Value;
            }
        }
        
        // The funding filter is the last one copied. Every flag and threshold has to be assigned
        // before the sync call below.
        if (presetDTO.WatchlistFilters.FundingThresholdEnabled)
        {
            if (presetDTO.WatchlistFilters.FundingThreshold.HasValue)
            {
                result.FundingThresholdEnabled = true;
                result.FundingThreshold = presetDTO.WatchlistFilters.FundingThreshold.Value;
            }
        }

        // This runs once, after all filter flags and thresholds are set, so it sees the final
        // state of the restored filters.
        result.SyncEnabledFilters();

        return result;
    }
    
    private WatchlistModel MapToModel(WatchlistPresetDTO presetDTO)
    {
        return MapToModel(presetDTO, _watchlistGenericConfiguration, _createPaywallAccessCoordinator);
    }
    #endregion Helpers
}
