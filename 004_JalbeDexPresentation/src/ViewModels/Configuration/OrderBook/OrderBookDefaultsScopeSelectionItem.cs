using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Notifications;


namespace JalbeDex.Presentation.ViewModels.Configuration.OrderBook
{
    /// <summary>
    /// Entry in the order book defaults scope list: a null exchange means the global defaults.
    /// </summary>
    public sealed class OrderBookDefaultsScopeSelectionItem : DynamicLocalizedNotifyPropertyChangedBase
    {
        public CommonExchangeType? ExchangeType { get; init; }
        public bool IsGlobal => ExchangeType is null;

        [LocalizedProperty]
        public string DisplayName => IsGlobal ? L[TranslationKey.OrderBookDefaultsGlobalScopeText] : ExchangeType!.Value.ToString();

        /// <summary>
        /// Returns DisplayName so controls that render items with ToString show the same text.
        /// </summary>
        public override string ToString() => DisplayName;
    }
}
