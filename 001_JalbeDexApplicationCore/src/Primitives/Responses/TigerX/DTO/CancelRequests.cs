using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

/// <summary>Closes the whole position of a symbol.</summary>
public sealed class ClosePositionRequest
{
    public string? Sym { get; set; }
}

public sealed class ClosePositionResponseData
{
    [JsonPropertyName("orderId")]
    public string OrderId { get; set; } = string.Empty;
}

/// <summary>Cancels one order by its id or by the client's own id.</summary>
public sealed class CancelOrderRequest
{
    public string? OrderId { get; set; }

    public string? ClientOrderId { get; set; }
}

public sealed class CancelOrderResponseData
{
    [JsonPropertyName("orderId")]
    public string OrderId { get; set; } = string.Empty;

    [JsonPropertyName("clientOrderId")]
    public string ClientOrderId { get; set; } = string.Empty;
}

/// <summary>Cancels every open order, of one exchange type when it is given.</summary>
public sealed class CancelAllOrdersRequest
{
    public CommonExchangeType? ExchangeType { get; set; }
}

public sealed class CancelAllOrdersResponseData
{
    [JsonPropertyName("orderIds")]
    public List<string> OrderIds { get; set; } = [];
}

/// <summary>Cancels one conditional order by its id or by the client's own id.</summary>
public sealed class CancelAlgoOrderRequest
{
    public string? AlgoOrderId { get; set; }

    public string? ClientOrderId { get; set; }
}

public sealed class CancelAlgoOrderResponseData
{
    [JsonPropertyName("algoOrderId")]
    public string AlgoOrderId { get; set; } = string.Empty;

    [JsonPropertyName("clientOrderId")]
    public string ClientOrderId { get; set; } = string.Empty;
}

/// <summary>Open conditional orders, filtered as <see cref="GetOrdersRequest"/> filters the open orders.</summary>
public sealed class GetAlgoOrdersRequest
{
    public string? Sym { get; set; }

    public CommonExchangeType? Exchange { get; set; }

    public BusinessType? BusinessType { get; set; }

    public DateTime? Begin { get; set; }

    public DateTime? End { get; set; }

    public int? Page { get; set; }

    public int? PageSize { get; set; }
}

/// <summary>A page of open conditional orders, in the page shape of <see cref="GetOrdersResponseData"/>.</summary>
public sealed class GetAlgoOrdersResponseData
{
    [JsonPropertyName("page")]
    public int Page { get; set; }

    [JsonPropertyName("pageSize")]
    public int PageSize { get; set; }

    [JsonPropertyName("pageNum")]
    public int PageNum { get; set; }

    [JsonPropertyName("totalSize")]
    public int TotalSize { get; set; }

    [JsonPropertyName("list")]
    public List<OpenAlgoOrderItem> List { get; set; } = [];
}
