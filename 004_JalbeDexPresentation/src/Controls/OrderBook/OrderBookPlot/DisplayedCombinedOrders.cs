/*
 * Models a group of DisplayedOrder items shown as one entry, with their total quantity and
 * preformatted quantity and count strings.
 */
namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;

public class DisplayedCombinedOrders
{
    public List<DisplayedOrder> ContainedOrders
    {
        get => _containedOrders;
        set => _containedOrders = value;
    }

    public decimal Quantity
    {
        get => _quantity;
        set => _quantity = value;
    }

    public string QuantityText
    {
        get => _quantityText;
        set => _quantityText = value;
    }

    public string CountText
    {
        get => _countText;
        set => _countText = value;
    }

    /// <summary>
    /// HasValue is set apart from the list, so nothing here ties it to ContainedOrders being
    /// non-empty.
    /// </summary>
    public bool HasValue;
    private decimal _quantity;
    private List<DisplayedOrder> _containedOrders = [];
    private string _quantityText = string.Empty;
    private string _countText = string.Empty;
}
