/*
 * Saved settings of an order-book view, identified by Guid. Each setting is nullable, so a saved
 * state can leave any of them unset. CurrencyPair is excluded from JSON and exists only in memory.
 * Clone builds a copy of a state under a different Guid.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.OrderBook;

public class OrderBookStateSaveModel
{
    public Guid Guid { get; set; }

    public int? ClusterTimeIntervalMinutes { get; set; }

    public decimal? DynamicPrecisionStep { get; set; }

    public int? PrecisionStep { get; set; }

    public double? ClusterColumnWidth { get; set; }

    public double? FirstControlColumnWidth { get; set; }

    public double? SecondControlColumnWidth { get; set; }

    public double? ThirdControlColumnWidth { get; set; }

    public Primitives.Enums.OrderBook.OrderBookMode? OrderBookMode { get; set; }

    public OrderBookStateSaveModel(Guid guid)
    {
        Guid = guid;
    }

    /// <summary>
    /// System.Text.Json creates instances through this public parameterless constructor when it
    /// reads saved JSON.
    /// </summary>
    public OrderBookStateSaveModel() { }

    /// <summary>
    /// This property is skipped by the serializer. Saved JSON never holds a currency pair, so after
    /// loading it stays null until the code sets it.
    /// </summary>
    [JsonIgnore]
    public Primitives.Records.CurrencyPairKey? CurrencyPair { get; set; }

    /// <summary>
    /// Copies every setting, including the non-serialized CurrencyPair, so the result differs from
    /// the source only by Guid. Any property added to this class must also be added here, or clones
    /// will lose it.
    /// </summary>
    public static OrderBookStateSaveModel Clone(
        OrderBookStateSaveModel source,
        Guid guid)
    {
        return new OrderBookStateSaveModel
        {
            Guid = guid,
            ClusterTimeIntervalMinutes = source.ClusterTimeIntervalMinutes,
            DynamicPrecisionStep = source.DynamicPrecisionStep,
            PrecisionStep = source.PrecisionStep,
            ClusterColumnWidth = source.ClusterColumnWidth,
            FirstControlColumnWidth = source.FirstControlColumnWidth,
            SecondControlColumnWidth = source.SecondControlColumnWidth,
            ThirdControlColumnWidth = source.ThirdControlColumnWidth,
            OrderBookMode = source.OrderBookMode,
            CurrencyPair = source.CurrencyPair
        };
    }
}
