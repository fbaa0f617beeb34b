/*
 * Exposes localized strings as read-only properties on the partial class L, which derives from
 * NotifyPropertyChangedBase. Each property is an expression-bodied getter that passes one
 * TranslationKey member to the Instance indexer. Nothing is cached here, so each read returns
 * whatever that indexer yields at that moment. None of these properties has a setter, a backing
 * field or a change notification of its own, and each carries the LocalizedProperty attribute.
 */
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Localization.Services;

public partial class L : NotifyPropertyChangedBase
{
    /// <summary>
    /// In the threshold labels that follow, the property name matches its TranslationKey member
    /// exactly. Renaming one side means renaming the other. Pointing a getter at the wrong member
    /// still compiles, so check the pairing by eye.
    /// </summary>
    [LocalizedProperty] public string ScreenerAlertsBtcCorrelationThreshold => Instance[TranslationKey.ScreenerAlertsBtcCorrelationThreshold];
    [LocalizedProperty] public string ScreenerAlertsRelativeVolumeThreshold => Instance[TranslationKey.ScreenerAlertsRelativeVolumeThreshold];
    [LocalizedProperty] public string ScreenerAlertsMinChangePercent1h => Instance[TranslationKey.ScreenerAlertsMinChangePercent1h];
    [LocalizedProperty] public string ScreenerAlertsMinChangePercent4h => Instance[TranslationKey.ScreenerAlertsMinChangePercent4h];
    [LocalizedProperty] public string ScreenerAlertsMinChangePercent24h => Instance[TranslationKey.ScreenerAlertsMinChangePercent24h];
    [LocalizedProperty] public string ScreenerAlertsVolatilityThreshold => Instance[TranslationKey.ScreenerAlertsVolatilityThreshold];
    [LocalizedProperty] public string ScreenerAlertsVolatilityExpandThreshold => Instance[TranslationKey.ScreenerAlertsVolatilityExpandThreshold];
    [LocalizedProperty] public string ScreenerAlertsImpulsePercentThreshold => Instance[TranslationKey.ScreenerAlertsImpulsePercentThreshold];
    /// <summary>
    /// Each Hint property here uses the same key stem as its threshold with Hint appended, as with
    /// ScreenerAlertsMinChangePercent1h and ScreenerAlertsMinChangePercent1hHint. Keep both keys in
    /// step when adding or renaming a threshold.
    /// </summary>
    [LocalizedProperty] public string ScreenerAlertsIsNotificationsEnabledHint => Instance[TranslationKey.ScreenerAlertsIsNotificationsEnabledHint];
    [LocalizedProperty] public string ScreenerAlertsDensityNearbyHint => Instance[TranslationKey.ScreenerAlertsDensityNearbyHint];
    [LocalizedProperty] public string ScreenerAlertsNatrThresholdHint => Instance[TranslationKey.ScreenerAlertsNatrThresholdHint];
    [LocalizedProperty] public string ScreenerAlertsBtcCorrelationThresholdHint => Instance[TranslationKey.ScreenerAlertsBtcCorrelationThresholdHint];
    [LocalizedProperty] public string ScreenerAlertsRelativeVolumeThresholdHint => Instance[TranslationKey.ScreenerAlertsRelativeVolumeThresholdHint];
    [LocalizedProperty] public string ScreenerAlertsMinChangePercent1hHint => Instance[TranslationKey.ScreenerAlertsMinChangePercent1hHint];
    [LocalizedProperty] public string ScreenerAlertsMinChangePercent4hHint => Instance[TranslationKey.ScreenerAlertsMinChangePercent4hHint];
    [LocalizedProperty] public string ScreenerAlertsMinChangePercent24hHint => Instance[TranslationKey.ScreenerAlertsMinChangePercent24hHint];
    [LocalizedProperty] public string ScreenerAlertsVolatilityThresholdHint => Instance[TranslationKey.ScreenerAlertsVolatilityThresholdHint];
    [LocalizedProperty] public string ScreenerAlertsVolatilityExpandThresholdHint => Instance[TranslationKey.ScreenerAlertsVolatilityExpandThresholdHint];
    [LocalizedProperty] public string ScreenerAlertsImpulsePercentThresholdHint => Instance[TranslationKey.ScreenerAlertsImpulsePercentThresholdHint];
    /// <summary>
    /// This key stem is ScreenerVolumeExpand, without the Alerts segment. The matching triggered
    /// text reads ScreenerAlertsVolumeExpandTriggered, so search for both stems when changing this
    /// threshold's wording.
    /// </summary>
    [LocalizedProperty] public string ScreenerVolumeExpandThresholdHint => Instance[TranslationKey.ScreenerVolumeExpandThresholdHint];

    /// <summary>
    /// The voice-announcement properties read keys with the bare Screener prefix. Property name and
    /// key are identical throughout this group.
    /// </summary>
    [LocalizedProperty] public string ScreenerVoiceAnnouncementSection => Instance[TranslationKey.ScreenerVoiceAnnouncementSection];
    [LocalizedProperty] public string ScreenerSpeakOnDensityNearbyVoice => Instance[TranslationKey.ScreenerSpeakOnDensityNearbyVoice];
    [LocalizedProperty] public string ScreenerSpeakOnRuleAlertsVoice => Instance[TranslationKey.ScreenerSpeakOnRuleAlertsVoice];
    [LocalizedProperty] public string ScreenerSpeakOnNewDensityVoice => Instance[TranslationKey.ScreenerSpeakOnNewDensityVoice];
    [LocalizedProperty] public string ScreenerAlertsNewDensity => Instance[TranslationKey.ScreenerAlertsNewDensity];
    /// <summary>
    /// Bid and Ask are two separate keys rather than one value with a side filled in, so each
    /// side's text is looked up on its own.
    /// </summary>
    [LocalizedProperty] public string ScreenerNewDensitySideBid => Instance[TranslationKey.ScreenerNewDensitySideBid];
    [LocalizedProperty] public string ScreenerNewDensitySideAsk => Instance[TranslationKey.ScreenerNewDensitySideAsk];
    [LocalizedProperty] public string ScreenerAlertsNewDensityEnabled => Instance[TranslationKey.ScreenerAlertsNewDensityEnabled];
    [LocalizedProperty] public string ScreenerAlertsNewDensityEnabledHint => Instance[TranslationKey.ScreenerAlertsNewDensityEnabledHint];

    [LocalizedProperty] public string ScreenerTtsVoiceNameField => Instance[TranslationKey.ScreenerTtsVoiceNameField];
    /// <summary>
    /// The Triggered strings come back exactly as the indexer yields them. No string.Format or
    /// substitution happens here, so any numbers or symbols shown next to them must be added by
    /// whoever reads the property.
    /// </summary>
    [LocalizedProperty] public string ScreenerAlertsNatrTriggered => Instance[TranslationKey.ScreenerAlertsNatrTriggered];
    [LocalizedProperty] public string ScreenerAlertsBtcCorrelationTriggered => Instance[TranslationKey.ScreenerAlertsBtcCorrelationTriggered];
    [LocalizedProperty] public string ScreenerAlertsRelativeVolumeTriggered => Instance[TranslationKey.ScreenerAlertsRelativeVolumeTriggered];
    [LocalizedProperty] public string ScreenerAlertsMinChangePercent1hTriggered => Instance[TranslationKey.ScreenerAlertsMinChangePercent1hTriggered];
    [LocalizedProperty] public string ScreenerAlertsMinChangePercent4hTriggered => Instance[TranslationKey.ScreenerAlertsMinChangePercent4hTriggered];
    [LocalizedProperty] public string ScreenerAlertsMinChangePercent24hTriggered => Instance[TranslationKey.ScreenerAlertsMinChangePercent24hTriggered];
    [LocalizedProperty] public string ScreenerAlertsVolatilityTriggered => Instance[TranslationKey.ScreenerAlertsVolatilityTriggered];
    [LocalizedProperty] public string ScreenerAlertsVolatilityExpandTriggered => Instance[TranslationKey.ScreenerAlertsVolatilityExpandTriggered];
    [LocalizedProperty] public string ScreenerAlertsImpulsePercentTriggered => Instance[TranslationKey.ScreenerAlertsImpulsePercentTriggered];
    [LocalizedProperty] public string ScreenerAlertsVolumeExpandTriggered => Instance[TranslationKey.ScreenerAlertsVolumeExpandTriggered];

    /// <summary>
    /// From here, many property names carry a Text suffix that their keys lack. For example,
    /// ColumnsText reads TranslationKey.Columns and WatchlistFiltersText reads
    /// TranslationKey.WatchlistFilters.
    /// </summary>
    [LocalizedProperty] public string ColumnsText => Instance[TranslationKey.Columns];
    [LocalizedProperty] public string WatchlistFilteringModeText => Instance[TranslationKey.WatchlistFilteringMode];
    [LocalizedProperty] public string WatchlistFiltersText => Instance[TranslationKey.WatchlistFilters];
    [LocalizedProperty] public string WatchlistPriceThresholdText => Instance[TranslationKey.WatchlistPriceThreshold];
    /// <summary>
    /// This key drops both the Text suffix and the h: WatchlistVolume24hThresholdText reads
    /// TranslationKey.WatchlistVolume24Threshold. The change-percent keys just after it keep the h,
    /// as in WatchlistMinChangePercent24h.
    /// </summary>
    [LocalizedProperty] public string WatchlistVolume24hThresholdText => Instance[TranslationKey.WatchlistVolume24Threshold];
    [LocalizedProperty] public string WatchlistNatrThresholdText => Instance[TranslationKey.WatchlistNatrThreshold];
    /// <summary>
    /// Property and key both use the short form BtcCorr, while the screener alert keys spell out
    /// BtcCorrelation. Searching for one form will not find the other.
    /// </summary>
    [LocalizedProperty] public string WatchlistBtcCorrThresholdText => Instance[TranslationKey.WatchlistBtcCorrThreshold];
    [LocalizedProperty] public string WatchlistRelativeVolumeThresholdText => Instance[TranslationKey.WatchlistRelativeVolumeThreshold];
    [LocalizedProperty] public string WatchlistMinChangePercent1hText => Instance[TranslationKey.WatchlistMinChangePercent1h];
    [LocalizedProperty] public string WatchlistMinChangePercent4hText => Instance[TranslationKey.WatchlistMinChangePercent4h];
    [LocalizedProperty] public string WatchlistMinChangePercent24hText => Instance[TranslationKey.WatchlistMinChangePercent24h];
    [LocalizedProperty] public string WatchlistVolatilityThresholdText => Instance[TranslationKey.WatchlistVolatilityThreshold];
    [LocalizedProperty] public string WatchlistVolatilityExpandThresholdText => Instance[TranslationKey.WatchlistVolatilityExpandThreshold];
    [LocalizedProperty] public string WatchlistImpulsePercentThresholdText => Instance[TranslationKey.WatchlistImpulsePercentThreshold];
    /// <summary>
    /// The trade-count thresholds have one key per window: 5m, 1h, 4h and 24h. A new window needs a
    /// new TranslationKey member as well as a new property here.
    /// </summary>
    [LocalizedProperty] public string WatchlistTrades5mThresholdText => Instance[TranslationKey.WatchlistTrades5mThreshold];
    [LocalizedProperty] public string WatchlistTrades1hThresholdText => Instance[TranslationKey.WatchlistTrades1hThreshold];
    [LocalizedProperty] public string WatchlistTrades4hThresholdText => Instance[TranslationKey.WatchlistTrades4hThreshold];
    [LocalizedProperty] public string WatchlistTrades24hThresholdText => Instance[TranslationKey.WatchlistTrades24hThreshold];
    [LocalizedProperty] public string WatchlistVolumeExpandThresholdText => Instance[TranslationKey.WatchlistVolumeExpandThreshold];
    [LocalizedProperty] public string WatchlistFundingThresholdText => Instance[TranslationKey.WatchlistFundingThreshold];

    /// <summary>
    /// Small, Medium and Large read bare keys, again without the Text suffix that the property
    /// names carry.
    /// </summary>
    [LocalizedProperty] public string SmallText => Instance[TranslationKey.Small];
    [LocalizedProperty] public string MediumText => Instance[TranslationKey.Medium];
    [LocalizedProperty] public string LargeText => Instance[TranslationKey.Large];
    /// <summary>
    /// The notification-type properties keep name and key identical, each ending in
    /// NotificationTypes. This includes NotificationNotificationTypes, whose doubled word must be
    /// used exactly as written.
    /// </summary>
    [LocalizedProperty] public string AllNotificationTypes => Instance[TranslationKey.AllNotificationTypes];
    [LocalizedProperty] public string InformationNotificationTypes => Instance[TranslationKey.InformationNotificationTypes];
    [LocalizedProperty] public string SuccessNotificationTypes => Instance[TranslationKey.SuccessNotificationTypes];
    [LocalizedProperty] public string WarningNotificationTypes => Instance[TranslationKey.WarningNotificationTypes];
    [LocalizedProperty] public string ErrorNotificationTypes => Instance[TranslationKey.ErrorNotificationTypes];
    [LocalizedProperty] public string NotificationNotificationTypes => Instance[TranslationKey.NotificationNotificationTypes];
    [LocalizedProperty] public string ScreenerNotificationTypes => Instance[TranslationKey.ScreenerNotificationTypes];
    [LocalizedProperty] public string SignalNotificationTypes => Instance[TranslationKey.SignalNotificationTypes];
    /// <summary>
    /// ExternalIntegrations and ExternalIntegrationsText are two separate keys. Here a property
    /// ending in Text maps to a key that also ends in Text, unlike the watchlist group above.
    /// </summary>
    [LocalizedProperty] public string ExternalIntegrations => Instance[TranslationKey.ExternalIntegrations];
    [LocalizedProperty] public string ExternalIntegrationsText => Instance[TranslationKey.ExternalIntegrationsText];
    [LocalizedProperty] public string EnableExternalIntegrations => Instance[TranslationKey.EnableExternalIntegrations];
    [LocalizedProperty] public string EnableMcpLocalServer => Instance[TranslationKey.EnableMcpLocalServer];
    /// <summary>
    /// Like every other property, this is a lookup by TranslationKey; the getter does not generate,
    /// read or store any token.
    /// </summary>
    [LocalizedProperty] public string McpLocalBearerToken => Instance[TranslationKey.McpLocalBearerToken];
    [LocalizedProperty] public string McpLocalServerUrl => Instance[TranslationKey.McpLocalServerUrl];
    [LocalizedProperty] public string McpLocalServerUrlHint => Instance[TranslationKey.McpLocalServerUrlHint];
    [LocalizedProperty] public string CopyMcpLocalServerUrl => Instance[TranslationKey.CopyMcpLocalServerUrl];
    [LocalizedProperty] public string ExternalIntegrationsServerSection => Instance[TranslationKey.ExternalIntegrationsServerSection];
    [LocalizedProperty] public string McpLocalServerSection => Instance[TranslationKey.McpLocalServerSection];
    /// <summary>
    /// The five bearer-token strings (copy, regenerate, copy success, regenerate success and
    /// nothing to copy) are independent keys. Each outcome message can be changed without affecting
    /// the others.
    /// </summary>
    [LocalizedProperty] public string McpCopyBearerToken => Instance[TranslationKey.McpCopyBearerToken];
    [LocalizedProperty] public string McpRegenerateBearerToken => Instance[TranslationKey.McpRegenerateBearerToken];
    [LocalizedProperty] public string McpBearerTokenCopySuccess => Instance[TranslationKey.McpBearerTokenCopySuccess];
    [LocalizedProperty] public string McpBearerTokenRegenerateSuccess => Instance[TranslationKey.McpBearerTokenRegenerateSuccess];
    [LocalizedProperty] public string McpBearerTokenNothingToCopy => Instance[TranslationKey.McpBearerTokenNothingToCopy];
    /// <summary>
    /// ExchangeAvailabilityText, ConnectText and DisconnectText drop the Text suffix in their keys.
    /// ClearNotifications and ClearNotificationsToolTip have no suffix on either side.
    /// </summary>
    [LocalizedProperty] public string ExchangeAvailabilityText => Instance[TranslationKey.ExchangeAvailability];
    [LocalizedProperty] public string ConnectText => Instance[TranslationKey.Connect];
    [LocalizedProperty] public string DisconnectText => Instance[TranslationKey.Disconnect];
    [LocalizedProperty] public string ClearNotifications => Instance[TranslationKey.ClearNotifications];
    [LocalizedProperty] public string ClearNotificationsToolTip => Instance[TranslationKey.ClearNotificationsToolTip];
    /// <summary>
    /// The Cerberus group mixes both conventions. CerberusConnectionsText and EnterCerberusCodeText
    /// read keys that keep Text, EnterCerberusCodeTextFieldTitleText drops only the final Text, and
    /// the signal and description properties drop it entirely.
    /// </summary>
    [LocalizedProperty] public string CerberusConnectionsText => Instance[TranslationKey.CerberusConnectionsText];
    [LocalizedProperty] public string EnterCerberusCodeText => Instance[TranslationKey.EnterCerberusCodeText];
    [LocalizedProperty] public string CerberusConnect => Instance[TranslationKey.CerberusConnect];
    [LocalizedProperty] public string EnterCerberusCodeTextFieldTitleText => Instance[TranslationKey.EnterCerberusCodeTextFieldTitle];
    [LocalizedProperty] public string CerberusDistanceSignalText => Instance[TranslationKey.CerberusDistanceSignal];
    [LocalizedProperty] public string CerberusDensityVolumeChangeSignalText => Instance[TranslationKey.CerberusDensityVolumeChangeSignal];
    [LocalizedProperty] public string CerberusDistanceSignalHintText => Instance[TranslationKey.CerberusDistanceSignalHint];
    [LocalizedProperty] public string CerberusDensityVolumeChangeSignalHintText => Instance[TranslationKey.CerberusDensityVolumeChangeSignalHint];
    [LocalizedProperty] public string CerberusDescriptionText => Instance[TranslationKey.CerberusDescription];
    /// <summary>
    /// From CerberusStatusHeader to OpenCerberusChat, property and key names are identical.
    /// CerberusTelegramUserID keeps its uppercase ID on both sides.
    /// </summary>
    [LocalizedProperty] public string CerberusStatusHeader => Instance[TranslationKey.CerberusStatusHeader];
    [LocalizedProperty] public string CerberusTelegramUserID => Instance[TranslationKey.CerberusTelegramUserID];
    [LocalizedProperty] public string CerberusCreatedAt => Instance[TranslationKey.CerberusCreatedAt];
    [LocalizedProperty] public string CerberusRefresh => Instance[TranslationKey.CerberusRefresh];
    [LocalizedProperty] public string OpenCerberusChat => Instance[TranslationKey.OpenCerberusChat];

    /// <summary>
    /// AutoLevelsTouchesText, AutoLevelsMinTouchesText and AutoLevelsSyncWithOrderbookText map to
    /// keys without Text. The three Show properties map to keys that end in Text, so check each one
    /// against the enum rather than assuming a pattern.
    /// </summary>
    [LocalizedProperty] public string AutoLevelsTouchesText => Instance[TranslationKey.AutoLevelsTouches];
    [LocalizedProperty] public string AutoLevelsShowTouchesText => Instance[TranslationKey.AutoLevelsShowTouchesText];
    [LocalizedProperty] public string AutoLevelsShowPriceText => Instance[TranslationKey.AutoLevelsShowPriceText];
    [LocalizedProperty] public string AutoLevelsShowVolumeText => Instance[TranslationKey.AutoLevelsShowVolumeText];
    [LocalizedProperty] public string AutoLevelsMinTouchesText => Instance[TranslationKey.AutoLevelsMinTouches];
    [LocalizedProperty] public string AutoLevelsSyncWithOrderbookText => Instance[TranslationKey.AutoLevelsSyncWithOrderbook];
}
