using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

/// <summary>
/// 获取订单响应 - 订单
/// </summary>
public class GetOrdersResponseData
    {
        /// <summary>
        /// Paging fields are copied as sent; Page and PageNum are both kept because the payload
        /// carries both.
        /// </summary>
        [JsonPropertyName("page")]
        public int Page { get; set; }

        [JsonPropertyName("pageSize")]
        public int PageSize { get; set; }

        [JsonPropertyName("pageNum")]
        public int PageNum { get; set; }

        [JsonPropertyName("totalSize")]
        public int TotalSize { get; set; }

        /// <summary>
        /// Defaults to an empty list so an absent list never leaves this null.
        /// </summary>
        [JsonPropertyName("list")]
        public List<OrderItem> List { get; set; } = [];
    }
    /// <summary>
    /// 获取订单请求
    /// </summary>
    public class GetOrdersRequest
    {
        /// <summary>
        /// 交易对，如 BTCUSDT
        /// </summary>
        public string? Sym { get; set; }

        /// <summary>
        /// 交易所类型
        /// </summary>
        public CommonExchangeType Exchange { get; set; }

        /// <summary>
        /// 业务类型
        /// </summary>
        public BusinessType? BusinessType { get; set; }

        /// <summary>
        /// 查询的起始时间
        /// </summary>
        public DateTime? Begin { get; set; }

        /// <summary>
        /// 查询的结束时间
        /// </summary>
        public DateTime? End { get; set; }

        /// <summary>
        /// 分页
        /// </summary>
        public int? Page { get; set; }

        /// <summary>
        /// 每页数量
        /// </summary>
        public int? PageSize { get; set; }
    }
