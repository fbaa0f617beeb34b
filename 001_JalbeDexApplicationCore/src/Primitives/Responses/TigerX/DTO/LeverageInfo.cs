/*
 * Holds the leverage reply for one trading pair and the request that asks for it. The converter on
 * the class reads the JSON by hand so that `leverage` can come as a JSON string or a JSON number.
 * An empty array, a null or any other non-object token comes back as null instead of as an empty
 * object. Writing puts leverage out as a string.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

/// <summary>
/// 获取杠杆响应数据
/// 注意: API 返回的 leverage 可能是字符串格式，使用自定义转换器处理
/// </summary>
[JsonConverter(typeof(GetLeverageResponseDataConverter))]
public sealed class GetLeverageResponseData
{
    [JsonPropertyName("sym")]
    public string Sym { get; set; } = String.Empty;

    [JsonPropertyName("leverage")]
    public decimal Leverage { get; set; }
}

/// <summary>
/// GetLeverageResponseData 的自定义 JSON 转换器
/// 处理 leverage 字段可能是字符串或数字的情况
/// </summary>
public sealed class GetLeverageResponseDataConverter : JsonConverter<GetLeverageResponseData>
{
    /// <summary>
    /// Reads the token the reader is on now and does not call Read first, so the branch is chosen
    /// by the opening token of the whole value.
    /// </summary>
    public override GetLeverageResponseData? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.StartArray:
                // 处理空数组情况 [] -> 返回 null
                reader.Skip();
                return null;
            
            case JsonTokenType.StartObject:
                var result = new GetLeverageResponseData();
                // Goes through the object's tokens and returns at the matching EndObject. Nested
                // values are skipped, so no inner EndObject is seen here.
                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType.EndObject)
                    {
                        return result;
                    }

                    if (reader.TokenType == JsonTokenType.PropertyName)
                    {
                        var propertyName = reader.GetString();
                        // Moves from the property name to its value token, so each branch below
                        // starts on the value.
                        reader.Read();
                        
                        if (propertyName == "sym")
                        {
                            result.Sym = reader.TokenType == JsonTokenType.String
                                ? reader.GetString() ?? String.Empty
                                : String.Empty;
                        }
                        else if (propertyName == "leverage")
                        {
                            result.Leverage = ReadLeverage(ref reader);
                        }
                        else
                        {
                            // Skips the whole value of an unknown property, nested objects and
                            // arrays included, so the loop goes on at the next property name.
                            reader.Skip();
                        }
                    }
                }
                return result;
            
            case JsonTokenType.Null:
                return null;
            
            default:
                // 处理异常情况，跳过意外的 token 类型
                reader.Skip();
                return null;
        }
    }

    public override void Write(Utf8JsonWriter writer, GetLeverageResponseData value, JsonSerializerOptions options)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WriteString("sym", value.Sym);
        // Leverage goes out as an invariant-culture string, so 20.5m is written as "20.5". Reading
        // it back goes through the String branch of ReadLeverage.
        writer.WriteString("leverage", value.Leverage.ToString(CultureInfo.InvariantCulture));
        writer.WriteEndObject();
    }

    private static decimal ReadLeverage(ref Utf8JsonReader reader)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.String:
                // A leverage string that will not parse becomes 0 and no exception is thrown. For
                // example, "20" gives 20m, and "abc" or "" gives 0.
                return decimal.TryParse(reader.GetString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var result) 
                    ? result 
                    : 0;
            
            case JsonTokenType.Number:
                return reader.GetDecimal();
            
            default:
                // A leverage of true, false or null also becomes 0, so 0 stands both for a missing
                // value and for a value that could not be read.
                return 0;
        }
    }
}

/// <summary>
/// 获取杆杠请求
/// </summary>
public sealed class GetLeverageRequest
{
    /// <summary>
    /// 交易对，如 BTCUSDT
    /// </summary>
    public required string Sym { get; set; }
}
