/*
 * Keeps one configuration model per exchange and market type and forwards each model's change
 * events to callbacks supplied by the owner. While the batch-loading predicate returns true, only
 * the configuration-area callback fires and the per-market callbacks are held back. Loading from a
 * DTO first detaches, disposes and drops every model, then rebuilds from the DTO's integer-keyed
 * maps. Building a DTO does the reverse and leaves out markets with nothing set. Trade quantity
 * lookups use the global value when a market has no entry for the type.
 */
using System.ComponentModel;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Configurations.OrderBook;

/// <summary>
/// 거래소·마켓 유형 단위 호가창 기본값 저장소.
/// </summary>
public sealed class OrderBookMarketDefaultsStore {
    /// <summary>
    /// Entries are added only through GetOrCreateMarketDefaultsCore, so each key here also has
    /// handlers in the two dictionaries below.
    /// </summary>
    private readonly Dictionary<OrderBookMarketDefaultsKey, OrderBookMarketDefaultsConfigurationModel> _marketDefaults = new();
    /// <summary>
    /// The exact delegate instances are kept so ClearMarketDefaultsRuntime can unsubscribe them; a
    /// new lambda would not match.
    /// </summary>
    private readonly Dictionary<OrderBookMarketDefaultsKey, PropertyChangedEventHandler> _volumeHandlers = new();
    private readonly Dictionary<OrderBookMarketDefaultsKey, PropertyChangedEventHandler> _quantityHandlers = new();

    /// <summary>
    /// Called each time an event fires, so notifications follow the loading state at that moment.
    /// </summary>
    private readonly Func<bool> _isBatchLoading;
    private readonly Action _onConfigurationAreaChanged;
    private readonly Action<OrderBookMarketDefaultsKey> _marketVolumeSettingsChanged;
    private readonly Action<OrderBookMarketDefaultsKey> _marketTradeQuantitiesChanged;
    private readonly Action _marketDefaultsReloaded;
    private readonly Func<TradingQuantityType, decimal> _getGlobalFiatQuantity;

    /// <summary>
    /// Returns the live dictionary, so models added through it get no change handlers.
    /// </summary>
    public Dictionary<OrderBookMarketDefaultsKey, OrderBookMarketDefaultsConfigurationModel> MarketDefaults =>
        _marketDefaults;

    public OrderBookMarketDefaultsStore(
        Func<bool> isBatchLoading,
        Action onConfigurationAreaChanged,
        Action<OrderBookMarketDefaultsKey> marketVolumeSettingsChanged,
        Action<OrderBookMarketDefaultsKey> marketTradeQuantitiesChanged,
        Action marketDefaultsReloaded,
        Func<TradingQuantityType, decimal> getGlobalFiatQuantity) {
        _isBatchLoading = isBatchLoading;
        _onConfigurationAreaChanged = onConfigurationAreaChanged;
        _marketVolumeSettingsChanged = marketVolumeSettingsChanged;
        _marketTradeQuantitiesChanged = marketTradeQuantitiesChanged;
        _marketDefaultsReloaded = marketDefaultsReloaded;
        _getGlobalFiatQuantity = getGlobalFiatQuantity;
    }

    /// <summary>
    /// On a miss it creates, subscribes and registers a model, so the caller always gets a tracked
    /// instance.
    /// </summary>
    public OrderBookMarketDefaultsConfigurationModel GetOrCreateMarketDefaults(OrderBookMarketDefaultsKey key) {
        if (_marketDefaults.TryGetValue(key, out var existing)) {
            return existing;
        }

        return GetOrCreateMarketDefaultsCore(key);
    }

    /// <summary>
    /// Unlike GetOrCreateMarketDefaults, this never creates a model and returns null when none
    /// exists.
    /// </summary>
    public OrderBookVolumeSettings? GetMarketVolumeSettingsOrNull(CurrencyPairKey pairKey) {
        var key = new OrderBookMarketDefaultsKey(pairKey.ExchangeType, pairKey.MarketType);
        if (!_marketDefaults.TryGetValue(key, out var market)) {
            return null;
        }

        return market.VolumeSettings;
    }

    /// <summary>
    /// 마켓별 설정이 있으면 그 값을, 없으면 전역 기본 수량을 사용.
    /// </summary>
    public decimal ResolveTradeQuantityDefault(CurrencyPairKey pairKey, TradingQuantityType type) {
        // Only exchange and market type form the key, so every pair on the same exchange and
        // market shares one set of defaults.
        var key = new OrderBookMarketDefaultsKey(pairKey.ExchangeType, pairKey.MarketType);
        if (_marketDefaults.TryGetValue(key, out var market)) {
            var defaults = market.TradeQuantityDefaults;
            // The global value is used both when the market has no model and when Get returns null
            // for this type.
            if (defaults.Get(type) is { } q) {
                return q;
            }
        }

        return _getGlobalFiatQuantity(type);
    }

    public void ClearAllMarketDefaults() {
        ClearMarketDefaultsRuntime();
    }

    /// <summary>
    /// 외부(파일 등)에서 읽은 DTO로 재적재. <see cref="_marketDefaults"/>를 비우고 채운 뒤 알림.
    /// </summary>
    public void LoadMarketDefaultsFromDto(OrderBookMarketDefaultsOptionDTO? dto, bool notifyReloaded = true) {
        // Clearing first removes markets absent from the DTO, and the reload callback still fires
        // when the DTO is null or has no exchanges.
        ClearMarketDefaultsRuntime();
        if (dto?.Exchanges is not { Count: > 0 }) {
            if (notifyReloaded) {
                _marketDefaultsReloaded();
            }
            return;
        }

        foreach (var (exIdx, byMarket) in dto.Exchanges) {
            foreach (var (mkIdx, cfg) in byMarket) {
                // Integers that match no enum member are skipped rather than cast into undefined
                // values.
                if (!Enum.IsDefined(typeof(CommonExchangeType), exIdx) ||
                    !Enum.IsDefined(typeof(MarketType), mkIdx)) {
                    continue;
                }

                var key = new OrderBookMarketDefaultsKey((CommonExchangeType)exIdx, (MarketType)mkIdx);
                // After the clear this always makes a fresh model, with handlers attached before
                // the values are applied, so any PropertyChanged raised by the mapping passes
                // through them.
                var row = GetOrCreateMarketDefaultsCore(key);
                if (cfg.VolumeSettings != null) {
                    OrderBookVolumeSettingsDtoMapping.Apply(row.VolumeSettings, cfg.VolumeSettings);
                }
                if (cfg.TradeQuantities != null) {
                    OrderBookVolumeSettingsDtoMapping.ApplyTradeQuantities(row.TradeQuantityDefaults, cfg.TradeQuantities);
                }
            }
        }

        // One reload notification covers the whole load, not one per market.
        if (notifyReloaded) {
            _marketDefaultsReloaded();
        }
    }

    /// <summary>
    /// 현재 <see cref="_marketDefaults"/>를 파일 DTO 형태로 직렬화(빈 마켓 제외).
    /// </summary>
    public OrderBookMarketDefaultsOptionDTO BuildMarketDefaultsOptionDto() {
        // The outer key is the exchange as an int, and the inner key is the market type as an int.
        var exchanges = new Dictionary<int, Dictionary<int, OrderBookMarketConfigDTO>>();
        foreach (var (key, model) in _marketDefaults) {
            // Empty volume settings are written as null so IsMarketConfigEmpty can treat the row
            // as empty.
            var dtoRow = new OrderBookMarketConfigDTO {
                VolumeSettings = model.VolumeSettings.IsEmpty
                    ? null
                    : OrderBookVolumeSettingsDtoMapping.ToDto(model.VolumeSettings),
                TradeQuantities = OrderBookVolumeSettingsDtoMapping.ToMarketTradeQuantitiesDto(model.TradeQuantityDefaults),
            };
            // A row with nothing set is skipped, so no inner dictionary is created for an exchange
            // whose markets are all empty.
            if (OrderBookVolumeSettingsDtoMapping.IsMarketConfigEmpty(dtoRow)) {
                continue;
            }
            var ex = (int)key.ExchangeType;
            var mk = (int)key.MarketType;
            if (!exchanges.TryGetValue(ex, out var inner)) {
                inner = new Dictionary<int, OrderBookMarketConfigDTO>();
                exchanges[ex] = inner;
            }
            inner[mk] = dtoRow;
        }

        // The version is fixed at 1.
        return new OrderBookMarketDefaultsOptionDTO { Version = 1, Exchanges = exchanges };
    }

    /// <summary>
    /// Always creates a new model and overwrites the key, so callers must first check for an
    /// existing model or clear the store.
    /// </summary>
    private OrderBookMarketDefaultsConfigurationModel GetOrCreateMarketDefaultsCore(OrderBookMarketDefaultsKey key) {
        var created = new OrderBookMarketDefaultsConfigurationModel(key);
        AttachMarketDefaultsHandlers(key, created);
        _marketDefaults[key] = created;
        return created;
    }

    /// <summary>
    /// 마켓 설정의 변경 알림 구독.
    /// </summary>
    private void AttachMarketDefaultsHandlers(
        OrderBookMarketDefaultsKey key,
        OrderBookMarketDefaultsConfigurationModel model) {
        // The captured key tells the callback which market changed.
        var volumeHandler = new PropertyChangedEventHandler((_, _) => {
            _onConfigurationAreaChanged();
            if (!_isBatchLoading()) {
                _marketVolumeSettingsChanged(key);
            }
        });
        var quantityHandler = new PropertyChangedEventHandler((_, _) => {
            _onConfigurationAreaChanged();
            if (!_isBatchLoading()) {
                _marketTradeQuantitiesChanged(key);
            }
        });

        // Stored by key so ClearMarketDefaultsRuntime can find and remove them.
        _volumeHandlers[key] = volumeHandler;
        _quantityHandlers[key] = quantityHandler;

        model.VolumeSettings.PropertyChanged += volumeHandler;
        model.TradeQuantityDefaults.PropertyChanged += quantityHandler;
    }

    private void ClearMarketDefaultsRuntime() {
        // For each model, both handlers are detached and their entries removed before the model is
        // disposed.
        foreach (var kv in _marketDefaults.ToList()) {
            if (_volumeHandlers.TryGetValue(kv.Key, out var volumeHandler)) {
                kv.Value.VolumeSettings.PropertyChanged -= volumeHandler;
                _volumeHandlers.Remove(kv.Key);
            }
            if (_quantityHandlers.TryGetValue(kv.Key, out var quantityHandler)) {
                kv.Value.TradeQuantityDefaults.PropertyChanged -= quantityHandler;
                _quantityHandlers.Remove(kv.Key);
            }

            kv.Value.Dispose();
        }

        // The dictionary is emptied only after every model has been detached and disposed.
        _marketDefaults.Clear();
    }
}
