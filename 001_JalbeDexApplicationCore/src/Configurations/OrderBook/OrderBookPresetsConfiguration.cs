/*
 * Keeps order-book presets per currency pair: one default per pair, and shared custom presets
 * keyed by Guid that get a per-pair copy the first time a pair asks for them. Both kinds get the
 * pair's generated preset. The GetOrCreate methods lock, build on first access and cache. Create
 * and delete change the shared set, then raise ConfigurationAreaChanged and
 * CustomPresetSetChanged. Load merges DTO entries into the current graph with notification
 * switched off. Save takes a snapshot under the lock and serializes it outside. Each preset the
 * class builds forwards its own change event through OnConfigurationAreaChanged.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Configurations.OrderBook;

/// <summary>
/// Owns the order-book preset graph: per-pair default presets, per-pair generated presets,
/// shared custom presets and the lazily created per-pair copies of the custom presets.
/// The underlying dictionaries are mutated under a single shared synchronisation object.
/// </summary>
public class OrderBookPresetsConfiguration : IOrderBookPresetsConfigurationSavable
{
    #region Dependencies

    /// <summary>
    /// Handed to the constructor of every preset model built here.
    /// </summary>
    private readonly OrderBookGenericConfiguration orderBookGenericConfiguration;

    #endregion

    #region Events

    /// <summary>
    /// Raised only by CreateNewCustomPreset and DeleteCustomPreset, after the lock is released;
    /// Load and Reset never raise it.
    /// </summary>
    public event Action? CustomPresetSetChanged;

    #endregion

    #region Collections

    /// <summary>
    /// Per-pair default preset (one per <see cref="CurrencyPairKey"/>).
    /// </summary>
    private readonly Dictionary<CurrencyPairKey, OrderBookPresetConfigurationModel> presets = new();

    /// <summary>
    /// Guid -> shared custom preset state.
    /// </summary>
    private readonly Dictionary<Guid, OrderBookSharedPresetState> sharedPresetStatesByGuid = new();

    /// <summary>
    /// Guid -> (pair key -> per-pair copy) of each shared custom preset.
    /// </summary>
    private readonly Dictionary<Guid, Dictionary<CurrencyPairKey, OrderBookPresetConfigurationModel>> customPairsByGuid = new();

    /// <summary>
    /// Per-pair generated presets, created on demand and used by the default and custom presets of the pair.
    /// </summary>
    private readonly Dictionary<CurrencyPairKey, OrderBookGeneratedPreset> generatedPresets = new();

    /// <summary>
    /// Guards the dictionaries above. Events are raised outside the lock.
    /// </summary>
    private readonly object presetSynchronizationLocker = new();

    #endregion

    public OrderBookPresetsConfiguration(OrderBookGenericConfiguration orderBookGenericConfiguration)
    {
        this.orderBookGenericConfiguration = orderBookGenericConfiguration;
    }

	/// <summary>
	/// Returns a new collection on each call, with the default preset first and then one copy per
	/// shared custom preset in dictionary order. Any missing copies are created along the way. The
	/// nested calls lock the same object again, which Monitor allows on the same thread.
	/// </summary>
	public EnhancedObservableCollection<OrderBookPresetConfigurationModel> GetOrCreatePresets(CurrencyPair currencyPair)
	{
		lock (presetSynchronizationLocker)
		{
			var result = new EnhancedObservableCollection<OrderBookPresetConfigurationModel>
			{
				GetOrCreateDefaultPreset(currencyPair),
			};
			foreach (var presetGuid in sharedPresetStatesByGuid.Keys)
			{
				result.Add(GetOrCreateCustomPreset(currencyPair.ToCurrencyPairKey, presetGuid));
			}
			return result;
		}
	}

	/// <summary>
	/// Creating the default raises no ConfigurationAreaChanged; only later edits are forwarded. The
	/// name joins the default prefix and the pair's display symbol with the separator resource.
	/// </summary>
	public OrderBookPresetConfigurationModel GetOrCreateDefaultPreset(CurrencyPair currencyPair)
	{
		lock (presetSynchronizationLocker)
		{
			var pairKey = currencyPair.ToCurrencyPairKey;
			if (presets.TryGetValue(pairKey, out var existingPreset))
			{
				return existingPreset;
			}

			var generatedPreset = GetOrCreateGeneratedPreset(pairKey);
			var defaultPreset = new OrderBookPresetConfigurationModel(
				orderBookGenericConfiguration,
				generatedPreset,
				pairKey,
				null,
				OrderBookPresetType.Default,
				null)
			{
				Name = string.Join(Resources.OrderBookResources.Preset_Default_Name_Separator,
					[Resources.OrderBookResources.Default_Preset_Prefix, currencyPair.DisplaySymbol])
			};

			presets.Add(pairKey, defaultPreset);
			SubscribeToConfigurationAreaChanged(defaultPreset);
			return defaultPreset;
		}
	}

	/// <summary>
	/// No method here removes entries, so Reset and DeleteCustomPreset keep the generated preset
	/// each pair's presets share.
	/// </summary>
	public OrderBookGeneratedPreset GetOrCreateGeneratedPreset(CurrencyPairKey currencyPairKey)
	{
		lock (presetSynchronizationLocker)
		{
			if (generatedPresets.TryGetValue(currencyPairKey, out var preset))
			{
				return preset;
			}

			preset = new OrderBookGeneratedPreset { CurrencyPairKey = currencyPairKey };
			generatedPresets.Add(currencyPairKey, preset);
			return preset;
		}
	}

	/// <summary>
	/// An unknown or deleted guid falls back to the pair's default preset instead of failing.
	/// </summary>
	public OrderBookPresetConfigurationModel GetOrCreatePreset(CurrencyPair currencyPair, Guid? guid = null)
	{
		lock (presetSynchronizationLocker)
		{
			if (guid != null && sharedPresetStatesByGuid.ContainsKey((Guid)guid))
			{
				return GetOrCreateCustomPreset(currencyPair.ToCurrencyPairKey, (Guid)guid);
			}
			return GetOrCreateDefaultPreset(currencyPair);
		}
	}

	/// <summary>
	/// Returns (lazily creating on first access) the per-pair copy of the shared preset
	/// with the given guid.
	/// </summary>
	private OrderBookPresetConfigurationModel GetOrCreateCustomPreset(CurrencyPairKey currencyPairKey, Guid presetGuid)
	{
		if (!customPairsByGuid.TryGetValue(presetGuid, out var pairs))
		{
			pairs = new Dictionary<CurrencyPairKey, OrderBookPresetConfigurationModel>();
			customPairsByGuid[presetGuid] = pairs;
		}

		if (pairs.TryGetValue(currencyPairKey, out var existing))
		{
			return existing;
		}

		// Precondition: the caller holds the lock and the guid is in sharedPresetStatesByGuid;
		// otherwise this indexer throws KeyNotFoundException.
		var state = sharedPresetStatesByGuid[presetGuid];
		var generatedPreset = GetOrCreateGeneratedPreset(currencyPairKey);
		var preset = new OrderBookPresetConfigurationModel(
			orderBookGenericConfiguration,
			generatedPreset,
			currencyPairKey,
			presetGuid,
			OrderBookPresetType.Custom,
			state);

		pairs[currencyPairKey] = preset;
		SubscribeToConfigurationAreaChanged(preset);
		return preset;
	}

	/// <summary>
	/// Returns false for a default preset (null Guid) or an unknown guid. Copies are unsubscribed
	/// before their removed event and Dispose, so nothing they raise is forwarded; a single
	/// ConfigurationAreaChanged follows instead.
	/// </summary>
	public bool DeleteCustomPreset(OrderBookPresetConfigurationModel targetPresetConfiguration)
	{
		if (targetPresetConfiguration.Guid is not Guid guid)
		{
			return false;
		}

		lock (presetSynchronizationLocker)
		{
			if (!sharedPresetStatesByGuid.Remove(guid))
			{
				return false;
			}
			if (customPairsByGuid.Remove(guid, out var pairs))
			{
				foreach (var pair in pairs.Values)
				{
					UnsubscribeFromConfigurationAreaChanged(pair);
					pair.InvokeRemovedEvent();
					pair.Dispose();
				}
			}
		}

		InvokeConfigurationAreaChangedIfEnabled();
		CustomPresetSetChanged?.Invoke();

		return true;
	}

	/// <summary>
	/// The new copy is built only for currencyPair; other pairs get theirs lazily through
	/// GetOrCreateCustomPreset.
	/// </summary>
	public OrderBookPresetConfigurationModel CreateNewCustomPreset(
		CurrencyPair currencyPair,
		OrderBookPresetConfigurationModel targetPresetConfiguration)
	{
		OrderBookPresetConfigurationModel result;
		lock (presetSynchronizationLocker)
		{
			// Number the new shared preset by how many custom presets already exist.
			var existingCustomCount = sharedPresetStatesByGuid.Values.Count(state =>
				state.Name.Contains(Resources.OrderBookResources.Custom_Preset_Prefix));
			// Example: with no shared name containing the custom prefix, the name is the prefix
			// alone; with two, it is the prefix, the separator, then the copy-number prefix, 2 and
			// the copy-number suffix.
			var namePrefix = existingCustomCount <= 0
				? Resources.OrderBookResources.Custom_Preset_Prefix
				: string.Join(Resources.OrderBookResources.Preset_Default_Name_Separator,
					[Resources.OrderBookResources.Custom_Preset_Prefix, $"{Resources.OrderBookResources.Preset_Copy_Number_Prefix}{existingCustomCount}{Resources.OrderBookResources.Preset_Copy_Number_Suffix}"]);

			var newPresetName = namePrefix;

			var presetGuid = Guid.NewGuid();

			// Create the shared state first, then ask for the per-pair copy.
			var newState = new OrderBookSharedPresetState(presetGuid) { Name = newPresetName };
			sharedPresetStatesByGuid[presetGuid] = newState;
			// The state must be registered first because GetOrCreateCustomPreset reads it by
			// indexer.
			result = GetOrCreateCustomPreset(currencyPair.ToCurrencyPairKey, presetGuid);

		}
		InvokeConfigurationAreaChangedIfEnabled();
        CustomPresetSetChanged?.Invoke();
		return result;
	}

	#region IOrderBookPresetsConfigurationSavable

	public SavableConfigurationType ConfigurationAreaType => SavableConfigurationType.OrderBookPresets;

	public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;

	/// <summary>
	/// False until InitConfigurationAreaChanged is called. Load and Reset clear it while they work
	/// and set it true when they finish, even if Init was never called.
	/// </summary>
	private bool isConfigurationAreaChangedEnabled;

	/// <summary>
	/// Enables propagation of <see cref="ConfigurationAreaChanged"/>.
	/// </summary>
	public void InitConfigurationAreaChanged() => isConfigurationAreaChangedEnabled = true;

	private void InvokeConfigurationAreaChangedIfEnabled()
	{
		if (isConfigurationAreaChangedEnabled)
		{
			ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
		}
	}

	/// <summary>
	/// Every forwarded preset change is reported under this class's own area type; the incoming
	/// type is discarded.
	/// </summary>
	private void OnConfigurationAreaChanged(object? _, SavableConfigurationType type)
		=> InvokeConfigurationAreaChangedIfEnabled();

	/// <summary>
	/// Load does not clear existing state: defaults already in memory are reused and loaded over,
	/// and copies join existing shared presets with the same guid. A null dto only re-enables
	/// notification.
	/// </summary>
	public void Load(OrderBookPairsConfigurationDTO dto)
	{
		isConfigurationAreaChangedEnabled = default;
		if (dto == null)
		{
			isConfigurationAreaChangedEnabled = true;
			return;
		}

		lock (presetSynchronizationLocker)
		{
			foreach (var pairDto in dto.Pairs)
			{
				// The symbol is lowercased before the key is built.
				var currencyPairKey = new CurrencyPairKey(
					pairDto.Symbol.ToLowerInvariant(),
					pairDto.ExchangeType,
					pairDto.MarketType);
				var generatedPreset = GetOrCreateGeneratedPreset(currencyPairKey);

				if (pairDto.IsDefault)
				{
					if (!presets.TryGetValue(currencyPairKey, out var preset))
					{
						preset = new OrderBookPresetConfigurationModel(
							orderBookGenericConfiguration,
							generatedPreset,
							currencyPairKey,
							pairDto.Guid,
							OrderBookPresetType.Default,
							null)
						{ Name = pairDto.PresetName };
					}
					preset.Load(pairDto);

					// TryAdd does nothing when the default already existed and was reused.
					presets.TryAdd(currencyPairKey, preset);
					SubscribeToConfigurationAreaChanged(preset);
				}
				else
				{
					// A custom entry without a guid gets a fresh one, so it becomes a shared
					// preset of its own.
					var presetGuid = pairDto.Guid ?? Guid.NewGuid();
					// Only the first entry seen for a guid creates the state and takes its name;
					// the flag passed to Load tells the copy whether it was that first entry.
					var isCanonicalNew = !sharedPresetStatesByGuid.ContainsKey(presetGuid);
					if (isCanonicalNew)
					{
						var state = new OrderBookSharedPresetState(presetGuid) { Name = pairDto.PresetName };
						sharedPresetStatesByGuid[presetGuid] = state;
					}

					GetOrCreateCustomPreset(currencyPairKey, presetGuid)
						.Load(pairDto, isCanonicalNew);
				}
			}
		}

		isConfigurationAreaChangedEnabled = true;
	}

	/// <summary>
	/// The dictionaries are copied under the lock and the presets serialized outside it, so later
	/// mutation cannot disturb the enumeration.
	/// </summary>
	public OrderBookPairsConfigurationDTO Save()
	{
		var result = new OrderBookPairsConfigurationDTO { Pairs = [] };
		List<OrderBookPresetConfigurationModel> defaultPresets;
		Dictionary<Guid, Dictionary<CurrencyPairKey, OrderBookPresetConfigurationModel>> canonicalGuidToPresets;
		lock (presetSynchronizationLocker)
		{
			// Defaults without customisation are left out; GetOrCreateDefaultPreset rebuilds them
			// on demand.
			defaultPresets = presets.Values.Where(PresetWithCustomParameters).ToList();
			canonicalGuidToPresets = customPairsByGuid.ToDictionary(
				x => x.Key,
				y => new Dictionary<CurrencyPairKey, OrderBookPresetConfigurationModel>(y.Value));
		}

		foreach (var preset in defaultPresets)
		{
			result.Pairs.Add(preset.Save());
		}

		// For each shared preset the first copy is saved whole; further copies are saved only
		// when they carry their own volumes or lot quantities, and then without the shared fields.
		foreach (var (_, perPair) in canonicalGuidToPresets)
		{
			var first = true;
			foreach (var preset in perPair.Values)
			{
				var dtoPair = preset.Save();
				if (!first)
				{
					var secondaryVolume = dtoPair.Volumes;
					// A later copy is skipped when its volumes have neither base value nor
					// multiplier and it sets no lot quantity. Example: only LotQuantity5 set to 10
					// keeps the entry.
					if (secondaryVolume?.BaseValue is null && secondaryVolume?.BaseValueMultiplier is null
						&& !PresetCarriesVolumesOnly(dtoPair.LotQuantities))
					{
						continue;
					}
					dtoPair.VolumeSettings = null;
					dtoPair.Ticks = null;
					dtoPair.Cluster = null;
					dtoPair.UseDollarMode = null;
					dtoPair.UsdQuantities = null;
				}

				result.Pairs.Add(dtoPair);
				// The first copy is never skipped, so each shared preset that has copies writes at
				// least one entry.
				first = false;
			}
		}

		return result;
	}

	private static bool PresetCarriesVolumesOnly(LotQuantitiesDTO? lotQuantities)
	{
		// The ?? chain yields the first non-null of the five quantities, so the result is true
		// when any one of them is set.
		return lotQuantities is not null && (lotQuantities.LotQuantity1 ?? lotQuantities.LotQuantity2 ?? lotQuantities.LotQuantity3 ?? lotQuantities.LotQuantity4 ?? lotQuantities.LotQuantity5) is not null;
	}

	/// <summary>A preset is worth saving only when it has overwritten fields,
	/// non-empty volume settings, or modified trade quantities.</summary>
	private static bool PresetWithCustomParameters(OrderBookPresetConfigurationModel preset)
	{
		return preset.OverwrittenFields.Any()
			|| !preset.VolumeSettings.IsEmpty
			|| preset.OrderBookTradeQuantities.IsModified;
	}

	/// <summary>
	/// Every custom copy is disposed and every shared state dropped. Default presets stay
	/// registered and subscribed and are reset in place. With the flag off, anything they raise
	/// here is not forwarded, and no event of this class fires.
	/// </summary>
	public void Reset()
	{
		isConfigurationAreaChangedEnabled = default;
		lock (presetSynchronizationLocker)
		{
			foreach (var perPair in customPairsByGuid.Values)
			{
				foreach (var pair in perPair.Values.ToList())
				{
					UnsubscribeFromConfigurationAreaChanged(pair);
					pair.InvokeRemovedEvent();
					pair.Dispose();
				}
				perPair.Clear();
			}
			customPairsByGuid.Clear();
			sharedPresetStatesByGuid.Clear();
			foreach (var preset in presets.Values)
			{
				preset.Reset();
			}
		}
		isConfigurationAreaChangedEnabled = true;
	}

	#endregion

	#region Private helpers

	private void SubscribeToConfigurationAreaChanged(OrderBookPresetConfigurationModel preset)
	{
		// Turns on the preset's own propagation before this class subscribes to it.
		preset.InitConfigurationAreaChanged();
		preset.ConfigurationAreaChanged += OnConfigurationAreaChanged;
	}

	private void UnsubscribeFromConfigurationAreaChanged(OrderBookPresetConfigurationModel preset)
	{
		preset.ConfigurationAreaChanged -= OnConfigurationAreaChanged;
	}

	#endregion
}
