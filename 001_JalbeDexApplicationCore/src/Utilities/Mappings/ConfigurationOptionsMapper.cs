/*
 * Stores and reads configuration options whose values are JSON elements keyed by OptionType. Lists
 * become dictionaries, values are serialized into options, and typed reads fall back to a default
 * when an option is missing, holds JSON null or fails to parse.
 */
using System.Collections.Generic;
using System.Text.Json;

using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

namespace JalbeDex.ApplicationCore.Utilities.Mappings;

public static class ConfigurationOptionsMapper
{
	/// <summary>
	/// Also covers a deserialized null, so the caller's default comes back in all three fallback
	/// cases.
	/// </summary>
	private static T DeserializeOrDefault<T>(T defaultValue, OptionDTO option)
	{
		if (option.OptionParameter.ValueKind == JsonValueKind.Null)
		{
			return defaultValue;
		}

		try
		{
			return JsonSerializer.Deserialize<T>(option.OptionParameter.GetRawText()) ?? defaultValue;
		}
		catch (JsonException)
		{
			return defaultValue;
		}
	}

	public static T? GetTypedValue<T>(
		T? defaultValue,
		OptionType type,
		Dictionary<OptionType, OptionDTO> options
	)
	{
		return !options.TryGetValue(type, out var option)
			? defaultValue
			: DeserializeOrDefault(defaultValue, option);
	}

	/// <summary>
	/// Unlike the overload above, this one falls back to default(T), such as 0 for int.
	/// </summary>
	public static T? GetTypedValue<T>(
		OptionType type,
		Dictionary<OptionType, OptionDTO> options
	)
	{
		if (
			!options.TryGetValue(type, out var option)
			|| option.OptionParameter.ValueKind == JsonValueKind.Null
		)
		{
			return default;
		}

		try
		{
			return JsonSerializer.Deserialize<T>(option.OptionParameter.GetRawText());
		}
		catch (JsonException)
		{
			return default;
		}
	}

	/// <summary>
	/// A repeated OptionType overwrites the earlier entry, so the last option in the list wins.
	/// </summary>
	public static Dictionary<OptionType, OptionDTO> OptionsToDictionary(List<OptionDTO> options)
	{
		var dict = new Dictionary<OptionType, OptionDTO>();
		foreach (var option in options)
		{
			dict[option.OptionEnum] = option;
		}
		return dict;
	}

	public static OptionDTO CreateOption<T>(T value, OptionType type)
	{
		var jsonElement = JsonSerializer.SerializeToElement(value);
		return new OptionDTO { OptionEnum = type, OptionParameter = jsonElement };
	}
}
