/*
 * Holds one aggregated price level for display: price, summed quantity, its text, the
 * CryptoExchange.Net ISymbolOrderBookEntry items behind it, and a pool flag. Nothing here computes
 * SumOfQuantity from VolumeList.
 */
using CryptoExchange.Net.Interfaces;
using System.Collections.Generic;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;

public class DisplayedOrderBookEntry
{
    string quantityText = string.Empty;
    public string QuantityText
    { get { return quantityText; }
        set { quantityText = value; }
    }

    decimal sumOfQuantity;
    public decimal SumOfQuantity
    {
        get { return sumOfQuantity; }
            set { sumOfQuantity = value; }
    }

    decimal price;
    public decimal Price
    { get { return price; }
        set { price = value; }
    }

    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    List<ISymbolOrderBookEntry> volumeList = [];
    public List<ISymbolOrderBookEntry> VolumeList
    { get { return volumeList; }
        set { volumeList = value; }
    }

    bool isInPool;
    public bool IsInPool
    { get { return isInPool; }
        set { isInPool = value; }
    }
}
