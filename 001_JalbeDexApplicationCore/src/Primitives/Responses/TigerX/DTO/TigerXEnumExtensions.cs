using System.Reflection;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

/// <summary>
/// The name a TigerX enum member is sent under (its JsonStringEnumMemberName, else its own name).
/// </summary>
public static class TigerXEnumExtensions
{
    public static string ToWireName<T>(this T value) where T : struct, Enum
    {
        string name = value.ToString();
        return typeof(T).GetField(name)?.GetCustomAttribute<JsonStringEnumMemberNameAttribute>()?.Name ?? name;
    }
}
