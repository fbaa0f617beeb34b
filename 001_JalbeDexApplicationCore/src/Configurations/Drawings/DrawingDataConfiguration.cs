/*
 * Keeps chart figures for each currency pair together with their subscribers, plus the levels read
 * during the last Load. Load maps each pair's DTO levels to GenericLevel objects and stores them
 * under a CurrencyPairKey whose symbol is lowercased. Only the Level, Signal, Ray and SignalTrend
 * types are kept. Save writes the live figures of every pair in Levels. It also writes the loaded
 * levels of any exchange passed as unavailable, so drawings for those exchanges are written back
 * even though they are not in Levels. Changes are signalled only through explicit
 * NotifyConfigurationChanged calls.
 */
using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using JalbeDex.ApplicationCore.Primitives.Records;

namespace JalbeDex.ApplicationCore.Configurations.Drawings;

public class DrawingDataConfiguration : IDrawingDataSavable
{
    /// <summary>
    /// Stores, for each pair, a tuple of figures and listeners. Save reads only the Figures part.
    /// </summary>
    private readonly ConcurrentDictionary<CurrencyPair,
        (List<GenericLevel> Figures, List<ILevelsSubscriber> Listeners)> _levels = new();

    /// <summary>
    /// Load only adds entries to this dictionary and never clears it. After a second Load, keys
    /// that were already present keep their earlier lists.
    /// </summary>
    private readonly Dictionary<CurrencyPairKey, List<GenericLevel>> _loadedLevels = new();

    public ConcurrentDictionary<CurrencyPair, (List<GenericLevel> Figures, List<ILevelsSubscriber> Listeners)> Levels =>
        _levels;

    /// <summary>
    ///     Уровни, загруженные в конфигурацию последний раз.
    /// </summary>
    public Dictionary<CurrencyPairKey, List<GenericLevel>> LoadedLevels => _loadedLevels;

    public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;
    public SavableConfigurationType ConfigurationAreaType { get; } = SavableConfigurationType.Drawings;

    /// <summary>
    /// No collection events are subscribed here. The area reports changes only through
    /// NotifyConfigurationChanged.
    /// </summary>
    public void InitConfigurationAreaChanged()
    {
    }

    /// <summary>
    /// Callers must invoke this after editing figures, because nothing in this class raises the
    /// event otherwise.
    /// </summary>
    public void NotifyConfigurationChanged()
    {
        ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
    }

    public void Load(DrawingsDTO dto)
    {
        foreach (var pairRelatedLevelsDto in dto.PairRelatedLevels)
        {
            // A symbol stored as "BTCUSDT" yields the key symbol "btcusdt", while the exchange and
            // market types are copied unchanged.
            var key = new CurrencyPairKey(pairRelatedLevelsDto.Symbol.ToLowerInvariant(),
                pairRelatedLevelsDto.ExchangeType, pairRelatedLevelsDto.MarketType);

            // Every loaded level starts untriggered. A missing or empty FigureId is replaced with
            // a fresh Guid, so no loaded level has an empty id. A null CanDrag becomes true.
            var loadedDrawings = pairRelatedLevelsDto.Levels.Select(levelsDto => new GenericLevel
            {
                IsTriggered = false,
                Price = levelsDto.Price,
                Side = levelsDto.Side,
                Type = levelsDto.Type,
                TimeStamp = levelsDto.TimeStamp,
                FigureId = levelsDto.FigureId is null || levelsDto.FigureId == Guid.Empty
                    ? Guid.NewGuid()
                    : levelsDto.FigureId.Value,
                CanDrag = levelsDto.CanDrag ?? true,
                CustomStrokeColorHex = levelsDto.CustomStrokeColorHex,
                CustomStrokeWidth = levelsDto.CustomStrokeWidth,
                CerberusId = levelsDto.CerberusId,
                CerberusLevelId = levelsDto.CerberusLevelId,
                TimeStamp2 = levelsDto.TimeStamp2,
                Price2 = levelsDto.Price2
            }).ToList();
            // The type filter runs after mapping. For example, a pair with three DTO levels, one
            // of another type, ends up storing two levels.
            loadedDrawings = loadedDrawings
                .Where(l => l.Type is GenericLevelType.Level
                    or GenericLevelType.Signal
                    or GenericLevelType.Ray
                    or GenericLevelType.SignalTrend)
                .ToList();
            // If the same key appears twice in the DTO, the first list is kept and the later one
            // is dropped.
            _loadedLevels.TryAdd(key, loadedDrawings);
        }
    }

    public DrawingsDTO Save(IEnumerable<CommonExchangeType> unavailableExchanges)
    {
        var dto = new DrawingsDTO
        {
            PairRelatedLevels = []
        };

        // The listeners are ignored and the symbol is written as stored in CurrencyPair. Triggered
        // figures are skipped, except rays, which are written even when triggered.
        foreach (var (pair, (currentFigures, _)) in _levels)
            dto.PairRelatedLevels.Add(new PairRelatedLevelsDTO
            {
                Symbol = pair.Symbol,
                ExchangeType = pair.ExchangeType,
                MarketType = pair.MarketType,
                Levels = currentFigures
                    .Where(l => l.Type is GenericLevelType.Level or GenericLevelType.Signal
                        or GenericLevelType.Ray or GenericLevelType.SignalTrend)
                    .Where(l => !l.IsTriggered || l.Type is GenericLevelType.Ray)
                    .Select(l =>
                    {
                        // The new id is assigned to the live figure itself, so later saves write
                        // the same id. Save therefore changes the figures it reads.
                        if (l.FigureId == Guid.Empty) l.FigureId = Guid.NewGuid();

                        return new LevelsDTO
                        {
                            Price = l.Price, Side = l.Side, TimeStamp = l.TimeStamp, Type = l.Type,
                            FigureId = l.FigureId,
                            CanDrag = l.CanDrag,
                            CustomStrokeColorHex = l.CustomStrokeColorHex,
                            CustomStrokeWidth = l.CustomStrokeWidth,
                            CerberusId = l.CerberusId,
                            CerberusLevelId = l.CerberusLevelId,
                            TimeStamp2 = l.TimeStamp2,
                            Price2 = l.Price2
                        };
                    })
                    .ToList()
            });

        // Loaded levels are written only for exchanges named in unavailableExchanges. For all
        // other exchanges, only the live figures above are written.
        foreach (var (pair, drawings) in _loadedLevels.Where(kvp => unavailableExchanges.Contains(kvp.Key.ExchangeType)))
            dto.PairRelatedLevels.Add(new PairRelatedLevelsDTO
            {
                Symbol = pair.Symbol,
                ExchangeType = pair.ExchangeType,
                MarketType = pair.MarketType,
                Levels = drawings
                    .Where(l => l.Type is GenericLevelType.Level or GenericLevelType.Signal
                        or GenericLevelType.Ray or GenericLevelType.SignalTrend)
                    .Where(l => !l.IsTriggered || l.Type is GenericLevelType.Ray)
                    .Select(l =>
                    {
                        if (l.FigureId == Guid.Empty) l.FigureId = Guid.NewGuid();

                        // This uses the same type and trigger filters as the live figures, so both
                        // sources produce the same LevelsDTO shape.
                        return new LevelsDTO
                        {
                            Price = l.Price, Side = l.Side, TimeStamp = l.TimeStamp, Type = l.Type,
                            FigureId = l.FigureId,
                            CanDrag = l.CanDrag,
                            CustomStrokeColorHex = l.CustomStrokeColorHex,
                            CustomStrokeWidth = l.CustomStrokeWidth,
                            CerberusId = l.CerberusId,
                            CerberusLevelId = l.CerberusLevelId,
                            TimeStamp2 = l.TimeStamp2,
                            Price2 = l.Price2
                        };
                    })
                    .ToList()
            });

        // With no live pairs and no matching loaded entries, the result holds an empty
        // PairRelatedLevels list rather than null.
        return dto;
    }
}
