/*
 * Plain data holders that System.Text.Json maps to and from saved configuration, each property
 * tied to a fixed snake_case key by JsonPropertyName. Watchlist filters pair each threshold with
 * its own on/off flag. The other types nest: a sound configuration holds a list of per-sound
 * entries, drawings hold per-pair groups of price levels, and a font configuration holds one font
 * entry per view. Options carry an enum with a raw JSON payload, and pairs identify a symbol on an
 * exchange and market. No type validates or computes anything, so every rule about the values
 * lives in the code that reads them.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Sounds;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects
{
    /// <summary>
    /// Every filter starts disabled with a null threshold, so an empty JSON object deserializes to
    /// a filter set that excludes nothing. The flag and the value are independent: enabled with a
    /// null threshold, or disabled with a value kept for later, are both representable and must be
    /// handled by the reader.
    /// </summary>
    public class WatchlistFiltersDTO
    {
        [JsonPropertyName("price_threshold_enabled")]
        public bool PriceThresholdEnabled { get; set; } = false;
        [JsonPropertyName("price_threshold")]
        public decimal? PriceThreshold { get; set; } = null;

        /// <summary>
        /// The key strings are the on-disk contract. System.Text.Json skips unknown keys by
        /// default, so changing a string here makes previously saved values silently fall back to
        /// the initializers below rather than fail.
        /// </summary>
        [JsonPropertyName("volume_24h__enabled")]
        public bool Volume24hThresholdEnabled { get; set; } = false;
        [JsonPropertyName("volume_24h_threshold")]
        public decimal? Volume24hThreshold { get; set; } = null;

        [JsonPropertyName("natr_threshold_enabled")]
        public bool NatrThresholdEnabled { get; set; } = false;
        [JsonPropertyName("natr_threshold")]
        public decimal? NatrThreshold { get; set; } = null;

        [JsonPropertyName("btc_correlation_threshold_enabled")]
        public bool BtcCorrelationThresholdEnabled { get; set; } = false;
        [JsonPropertyName("btc_correlation_threshold")]
        public decimal? BtcCorrelationThreshold { get; set; } = null;

        [JsonPropertyName("relative_volume_threshold_enabled")]
        public bool RelativeVolumeThresholdEnabled { get; set; } = false;
        [JsonPropertyName("relative_volume_threshold")]
        public decimal? RelativeVolumeThreshold { get; set; } = null;

        [JsonPropertyName("min_change_percent_1h_enabled")]
        public bool MinChangePercent1hEnabled { get; set; } = false;
        [JsonPropertyName("min_change_percent_1h")]
        public decimal? MinChangePercent1h { get; set; } = null;

        [JsonPropertyName("min_change_percent_4h_enabled")]
        public bool MinChangePercent4hEnabled { get; set; } = false;
        [JsonPropertyName("min_change_percent_4h")]
        public decimal? MinChangePercent4h { get; set; } = null;

        [JsonPropertyName("min_change_percent_24h_enabled")]
        public bool MinChangePercent24hEnabled { get; set; } = false;
        [JsonPropertyName("min_change_percent_24h")]
        public decimal? MinChangePercent24h { get; set; } = null;

        [JsonPropertyName("volatility_threshold_enabled")]
        public bool VolatilityThresholdEnabled { get; set; } = false;
        [JsonPropertyName("volatility_threshold")]
        public decimal? VolatilityThreshold { get; set; } = null;

        [JsonPropertyName("volatility_expand_threshold_enabled")]
        public bool VolatilityExpandThresholdEnabled { get; set; } = false;
        [JsonPropertyName("volatility_expand_threshold")]
        public decimal? VolatilityExpandThreshold { get; set; } = null;

        [JsonPropertyName("impulse_percent_threshold_enabled")]
        public bool ImpulsePercentThresholdEnabled { get; set; } = false;
        [JsonPropertyName("impulse_percent_threshold")]
        public decimal? ImpulsePercentThreshold { get; set; } = null;

        [JsonPropertyName("trades_5m_threshold_enabled")]
        public bool Trades5mThresholdEnabled { get; set; } = false;
        [JsonPropertyName("trades_5m_threshold")]
        public decimal? Trades5mThreshold { get; set; } = null;

        [JsonPropertyName("trades_1h_threshold_enabled")]
        public bool Trades1hThresholdEnabled { get; set; } = false;
        [JsonPropertyName("trades_1h_threshold")]
        public decimal? Trades1hThreshold { get; set; } = null;

        [JsonPropertyName("trades_4h_threshold_enabled")]
        public bool Trades4hThresholdEnabled { get; set; } = false;
        [JsonPropertyName("trades_4h_threshold")]
        public decimal? Trades4hThreshold { get; set; } = null;

        [JsonPropertyName("trades_24h_threshold_enabled")]
        public bool Trades24hThresholdEnabled { get; set; } = false;
        [JsonPropertyName("trades_24h_threshold")]
        public decimal? Trades24hThreshold { get; set; } = null;

        [JsonPropertyName("volume_expand_threshold_enabled")]
        public bool VolumeExpandThresholdEnabled { get; set; } = false;
        [JsonPropertyName("volume_expand_threshold")]
        public decimal? VolumeExpandThreshold { get; set; } = null;

        [JsonPropertyName("funding_threshold_enabled")]
        public bool FundingThresholdEnabled { get; set; } = false;
        [JsonPropertyName("funding_threshold")]
        public decimal? FundingThreshold { get; set; } = null;
    }
    /// <summary>
    /// Neither property has an initializer, so a file missing "sounds" leaves Sounds null rather
    /// than empty.
    /// </summary>
    public class SoundsConfigurationDTO
    {
        [JsonPropertyName("sounds")]
        public List<SoundDTO> Sounds { get; set; }
        [JsonPropertyName("tts_voice_name")]
        public string TtsVoiceName { get; set; }
    }
    public class SoundDTO
    {
        [JsonPropertyName("sound_type")]
        public SoundType SoundType { get; set; }
        /// <summary>
        /// Plain int with no range check; any bound on volume is applied, if at all, by whatever
        /// plays the sound.
        /// </summary>
        [JsonPropertyName("volume")]
        public int Volume { get; set; }
        [JsonPropertyName("custom_path")]
        public string CustomPath { get; set; }
        /// <summary>
        /// System.Text.Json only assigns properties present in the JSON, so entries saved without
        /// "voice_mode" come back as Custom rather than the enum's zero value.
        /// </summary>
        [JsonPropertyName("voice_mode")]
        public OverlayClockVoiceMode VoiceMode { get; set; } = OverlayClockVoiceMode.Custom;
        [JsonPropertyName("tts_text")]
        public string TtsText { get; set; }
    }
    public class DrawingsDTO
    {
        /// <summary>
        /// Null when the key is absent, as is Levels below; callers iterating either list need a
        /// null check.
        /// </summary>
        [JsonPropertyName("pair_related_levels")]
        public List<PairRelatedLevelsDTO> PairRelatedLevels { get; set; }
    }

    /// <summary>
    /// Symbol, exchange and market together are the only grouping data here. Nothing prevents two
    /// entries with the same triple, so lookups must decide which one wins.
    /// </summary>
    public class PairRelatedLevelsDTO
    {
        [JsonPropertyName("symbol")]
        public string Symbol { get; set; }
        [JsonPropertyName("exchange")]
        public CommonExchangeType ExchangeType { get; set; }
        [JsonPropertyName("market_type")]
        public MarketType MarketType { get; set; }
        [JsonPropertyName("levels")]
        public List<LevelsDTO> Levels { get; set; }
    }
    public class LevelsDTO
    {
        /// <summary>
        /// Non-nullable, so a level missing "timestamp" deserializes as DateTime.MinValue. The
        /// DateTime kind follows the offset, if any, in the stored string.
        /// </summary>
        [JsonPropertyName("timestamp")]
        public DateTime TimeStamp { get; set; }
        [JsonPropertyName("price")]
        public decimal Price { get; set; }
        [JsonPropertyName("order_side")]
        public TradingOperationType Side { get; set; }
        [JsonPropertyName("type")]
        public GenericLevelType Type { get; set; }

        /// <summary>
        /// The optional fields below default to null and stay null unless the JSON supplies them,
        /// so levels written before they were filled in still load, with every optional field left
        /// unset.
        /// </summary>
        [JsonPropertyName("figure_id")]
        public Guid? FigureId { get; set; } = null;
        [JsonPropertyName("can_drag")]
        public bool? CanDrag { get; set; } = null;
        [JsonPropertyName("custom_stroke_color_hex")]
        public string? CustomStrokeColorHex { get; set; } = null;
        [JsonPropertyName("custom_stroke_width")]
        public float? CustomStrokeWidth { get; set; } = null;
        [JsonPropertyName("cerberus_id")]
        public string? CerberusId { get; set; } = null;
        [JsonPropertyName("cerberus_level_id")]
        public string? CerberusLevelId { get; set; } = null;

        /// <summary>
        /// An optional second time/price point. When both are null, the level carries only the
        /// first point; the code does not require the two to be set together.
        /// </summary>
        [JsonPropertyName("timestamp2")]
        public DateTime? TimeStamp2 { get; set; } = null;
        [JsonPropertyName("price2")]
        public decimal? Price2 { get; set; } = null;
    }
    /// <summary>
    /// Each view's font entry is null when its key is missing, so consumers need their own fallback
    /// font.
    /// </summary>
    public class FontFamilyConfigurationDTO
    {
        [JsonPropertyName("orderbook_font_family")]
        public FontFamilyDTO OrderBookFontFamily { get; set; }
        [JsonPropertyName("chart_font_family")]
        public FontFamilyDTO ChartFontFamily { get; set; }
        [JsonPropertyName("screener_font_family")]
        public FontFamilyDTO ScreenerFontFamily { get; set; }
        [JsonPropertyName("watchlist_font_family")]
        public FontFamilyDTO WatchlistFontFamily { get; set; }
    }

    public class FontFamilyDTO
    {
        [JsonPropertyName("font_family_name")]
        public string FontFamilyName { get; set; }
        [JsonPropertyName("font_type")]
        public FontType FontType { get; set; }
    }

    public class OptionDTO
    {
        [JsonPropertyName("option_enum")]
        public OptionType OptionEnum { get; set; }
        /// <summary>
        /// Kept as an unparsed JsonElement, so any JSON shape is accepted here. Its meaning is
        /// decided only by whatever reads it together with OptionEnum, and a missing key leaves it
        /// as the default element with an undefined ValueKind.
        /// </summary>
        [JsonPropertyName("option_parameter")]
        public JsonElement OptionParameter { get; set; }
    }
    /// <summary>
    /// Identifies a market by the same three parts as PairRelatedLevelsDTO, but under different
    /// keys ("pair_symbol", "exchange_type"), so the two cannot be read from the same JSON object.
    /// </summary>
    public class PairDTO
    {
        [JsonPropertyName("pair_symbol")]
        public string PairSymbol { get; set; }
        [JsonPropertyName("market_type")]
        public MarketType MarketType { get; set; }
        [JsonPropertyName("exchange_type")]
        public CommonExchangeType ExchangeType { get; set; }
    }
}
