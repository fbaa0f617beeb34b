namespace JalbeDex.ApplicationCore.Primitives.Models.Drawings;

using Enums.OrderBook;
using Enums.Trade;

/// <summary>
/// Chart drawing level; TimeStamp2 and Price2 stay null for single-point levels and give the second
/// anchor otherwise.
/// </summary>
public class GenericLevel
{
    public DateTime TimeStamp { get; set; }
    public decimal Price { get; set; }

    public TradingOperationType Side { get; set; }

    public bool IsTriggered { get; set; }
    /// <summary>
    /// New levels are draggable unless a caller clears this.
    /// </summary>
    public bool CanDrag { get; set; } = true;
    public GenericLevelType Type { get; set; }

    public string? CerberusLevelId { get; set; }
    public string? CerberusId { get; set; }
    public Guid FigureId { get; set; }
    public string? CustomStrokeColorHex { get; set; }
    public float? CustomStrokeWidth { get; set; }
    public DateTime? TimeStamp2 { get; set;}
    public decimal? Price2 { get; set; }
    /// <summary>
    /// Strength of the auto-level candidate the level was made from.
    /// </summary>
    public double Strength { get; set; }
    public decimal? AzThreshold { get; set; }
    public decimal? DzThreshold { get; set; }
    public string Route { get; set; } = string.Empty;
    /// <summary>
    /// The level's colour: its custom stroke colour.
    /// </summary>
    public string? Color => CustomStrokeColorHex;
}
