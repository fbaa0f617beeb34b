/*
 * Exposes one read-only string property per translation key so that views can bind to localized
 * text, each getter indexing Instance with a TranslationKey member. None of the properties stores
 * a value: every read goes through the indexer again, so a property returns whatever Instance
 * yields at the moment it is read. Every property carries the LocalizedProperty attribute and
 * follows the same one-line pattern, and blank lines split them into groups. The class is partial
 * and derives from NotifyPropertyChangedBase, and it ends with two private fields holding a
 * Language value and an optional callback.
 */
using System;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Localization.Services;

/// <summary>
/// Provides index access to the current translation values and exposes
/// localized text properties for binding.
/// </summary>
public partial class L : NotifyPropertyChangedBase
{
    /// <summary>
    /// Expression-bodied getters like this one have no backing field, so reading UnlockText twice
    /// calls Instance[TranslationKey.Unlock] twice. If the values behind Instance change between
    /// the reads, the second read returns the new text. A binding that has already read the old
    /// string keeps it until it reads the property again.
    /// </summary>
    [LocalizedProperty] public string UnlockText => Instance[TranslationKey.Unlock];
    [LocalizedProperty] public string AvailableInPROText => Instance[TranslationKey.AvailableInPRO];
    [LocalizedProperty] public string ApplyText => Instance[TranslationKey.Apply];
    [LocalizedProperty] public string ChangeText => Instance[TranslationKey.Change];
    [LocalizedProperty] public string UploadText => Instance[TranslationKey.Upload];
    [LocalizedProperty] public string DescriptionText => Instance[TranslationKey.Description];
    [LocalizedProperty] public string AutoText => Instance[TranslationKey.Auto];
    [LocalizedProperty] public string DistanceText => Instance[TranslationKey.Distance];
    [LocalizedProperty] public string EnterToApplyText => Instance[TranslationKey.EnterToApply];
    [LocalizedProperty] public string EscToCancelText => Instance[TranslationKey.EscToCancel];
    [LocalizedProperty] public string EditText => Instance[TranslationKey.Edit];
    [LocalizedProperty] public string CancelText => Instance[TranslationKey.Cancel];
    [LocalizedProperty] public string CloseWindowText => Instance[TranslationKey.CloseWindow];
    [LocalizedProperty] public string CloseApplicationText => Instance[TranslationKey.CloseApplication];
    [LocalizedProperty] public string CloseConfirmationText => Instance[TranslationKey.CloseConfirmation];
    /// <summary>
    /// Each property maps to exactly one key, and the key is fixed at compile time. Adding a text
    /// therefore needs a matching TranslationKey member, and a missing member stops the build
    /// rather than failing at run time.
    /// </summary>
    [LocalizedProperty] public string CloseConfirmationEnsureText => Instance[TranslationKey.CloseConfirmationEnsure];

    /// <summary>
    /// This group begins after a blank line and uses the same pattern, so the grouping has no
    /// effect on behaviour. Reordering or regrouping properties changes nothing for callers that
    /// bind by property name.
    /// </summary>
    [LocalizedProperty] public string AddWorkspaceText => Instance[TranslationKey.AddWorkspace];
    [LocalizedProperty] public string WalletText => Instance[TranslationKey.Wallet];
    [LocalizedProperty] public string AssetText => Instance[TranslationKey.Asset];
    [LocalizedProperty] public string TotalProfitText => Instance[TranslationKey.TotalProfit];
    [LocalizedProperty] public string TotalFeeText => Instance[TranslationKey.TotalFee];
    [LocalizedProperty] public string UnrealizedPnlText => Instance[TranslationKey.UnrealizedPnl];
    [LocalizedProperty] public string BalanceText => Instance[TranslationKey.Balance];
    [LocalizedProperty] public string AvailableText => Instance[TranslationKey.Available];
    [LocalizedProperty] public string UnavailableText => Instance[TranslationKey.Unavailable];
    [LocalizedProperty] public string SymbolText => Instance[TranslationKey.Symbol];
    [LocalizedProperty] public string OrderStatusText => Instance[TranslationKey.OrderStatus];
    [LocalizedProperty] public string OrderTypeText => Instance[TranslationKey.OrderType];
    [LocalizedProperty] public string SideText => Instance[TranslationKey.Side];
    [LocalizedProperty] public string MarketText => Instance[TranslationKey.Market];
    [LocalizedProperty] public string AccountTypeText => Instance[TranslationKey.AccountType];
    [LocalizedProperty] public string PriceText => Instance[TranslationKey.Price];
    [LocalizedProperty] public string QuantityText => Instance[TranslationKey.Quantity];
    [LocalizedProperty] public string EntryPriceText => Instance[TranslationKey.EntryPrice];
    [LocalizedProperty] public string LiquidationPriceText => Instance[TranslationKey.LiquidationPrice];
    [LocalizedProperty] public string MarginTypeText => Instance[TranslationKey.MarginType];
    [LocalizedProperty] public string ExchangeTypeText => Instance[TranslationKey.ExchangeType];
    [LocalizedProperty] public string AddExchangeTypesText => Instance[TranslationKey.AddExchangeTypes];
    [LocalizedProperty] public string MarketPriceText => Instance[TranslationKey.MarketPrice];
    [LocalizedProperty] public string LeverageText => Instance[TranslationKey.Leverage];
    [LocalizedProperty] public string SearchBarText => Instance[TranslationKey.SearchBar];
    [LocalizedProperty] public string ChooseLanguageText => Instance[TranslationKey.ChooseLanguage];
    [LocalizedProperty] public string ChooseTimeZoneText => Instance[TranslationKey.ChooseTimeZone];
    [LocalizedProperty] public string LocalTimeZoneText => Instance[TranslationKey.LocalTimeZone];
    /// <summary>
    /// SoundsHeaderText and BrowseText below read keys named the same as the properties, including
    /// the Text suffix, while most other properties drop that suffix from the key. Renaming either
    /// side must keep each property paired with its current key.
    /// </summary>
    [LocalizedProperty] public string SoundsHeaderText => Instance[TranslationKey.SoundsHeaderText];
    [LocalizedProperty] public string BrowseText => Instance[TranslationKey.BrowseText];
    /// <summary>
    /// The two playback mode texts differ only in the key they read, Custom versus Tts. Swapping
    /// the keys would swap the labels shown for the two modes without any other visible error.
    /// </summary>
    [LocalizedProperty] public string SoundPlaybackModeCustomText => Instance[TranslationKey.SoundPlaybackModeCustom];
    [LocalizedProperty] public string SoundPlaybackModeTtsText => Instance[TranslationKey.SoundPlaybackModeTts];
    /// <summary>
    /// SoundTtsTextText keeps the doubled suffix because the key is SoundTtsText and the pattern
    /// appends Text. Bindings refer to the property by this exact name.
    /// </summary>
    [LocalizedProperty] public string SoundTtsTextText => Instance[TranslationKey.SoundTtsText];
    [LocalizedProperty] public string SoundTtsVoiceNameText => Instance[TranslationKey.SoundTtsVoiceName];
    [LocalizedProperty] public string SoundsSectionGeneralText => Instance[TranslationKey.SoundsSectionGeneral];
    [LocalizedProperty] public string SoundsSectionTradingText => Instance[TranslationKey.SoundsSectionTrading];
    [LocalizedProperty] public string SoundsSectionTradingSessionsText => Instance[TranslationKey.SoundsSectionTradingSessions];

    /// <summary>
    /// Properties here and in later groups still read from Instance, not from any field of this
    /// object. Two L objects therefore only show different text if Instance itself gives them
    /// different values.
    /// </summary>
    [LocalizedProperty] public string CreateNewChartText => Instance[TranslationKey.CreateNewChart];
    [LocalizedProperty] public string CreateNewOrderBookText => Instance[TranslationKey.CreateNewOrderBook];
    /// <summary>
    /// RenameText reads TranslationKey.RenameWorkspace, so the property name and the key name
    /// differ here. A search by property name will not find the key, and a change to either must
    /// keep this pairing.
    /// </summary>
    [LocalizedProperty] public string RenameText => Instance[TranslationKey.RenameWorkspace];
    [LocalizedProperty] public string BookmarkText => Instance[TranslationKey.Bookmark];
    [LocalizedProperty] public string DeleteText => Instance[TranslationKey.Delete];
    [LocalizedProperty] public string CopyText => Instance[TranslationKey.Copy];
    [LocalizedProperty] public string CopyTickerText => Instance[TranslationKey.CopyTicker];
    /// <summary>
    /// The three CopyTickerOn properties each read their own key. A view that shows all three gets
    /// three separate strings even if the translations happen to match.
    /// </summary>
    [LocalizedProperty] public string CopyTickerOnTabClickChartText => Instance[TranslationKey.CopyTickerOnTabClickChart];
    [LocalizedProperty] public string CopyTickerOnTabClickOrderBookText => Instance[TranslationKey.CopyTickerOnTabClickOrderBook];
    [LocalizedProperty] public string CopyTickerOnClickWatchlistText => Instance[TranslationKey.CopyTickerOnClickWatchlist];

    [LocalizedProperty] public string AssetsText => Instance[TranslationKey.Assets];
    [LocalizedProperty] public string OrdersText => Instance[TranslationKey.Orders];
    [LocalizedProperty] public string PositionsText => Instance[TranslationKey.Positions];
    /// <summary>
    /// The tooltip properties drop the Text suffix from their names, so bindings must use these
    /// exact names. Each still returns a plain string from the indexer.
    /// </summary>
    [LocalizedProperty] public string NotificationsButtonTooltip => Instance[TranslationKey.NotificationsButtonTooltip];
    [LocalizedProperty] public string WatchlistButtonTooltip => Instance[TranslationKey.WatchlistButtonTooltip];
    [LocalizedProperty] public string ScreenerButtonTooltip => Instance[TranslationKey.ScreenerButtonTooltip];
    [LocalizedProperty] public string OrderbookButtonTooltip => Instance[TranslationKey.OrderbookButtonTooltip];
    [LocalizedProperty] public string ChartButtonTooltip => Instance[TranslationKey.ChartButtonTooltip];
    [LocalizedProperty] public string ProfileText => Instance[TranslationKey.Profile];
    [LocalizedProperty] public string EditProfileText => Instance[TranslationKey.EditProfile];
    [LocalizedProperty] public string AvatarText => Instance[TranslationKey.Avatar];
    [LocalizedProperty] public string LogoutText => Instance[TranslationKey.Logout];
    [LocalizedProperty] public string DescribeYourselfText => Instance[TranslationKey.DescribeYourself];
    [LocalizedProperty] public string ShareConfigurationText => Instance[TranslationKey.ShareConfiguration];
    [LocalizedProperty] public string ShareWorkspaceLayoutText => Instance[TranslationKey.ShareWorkspaceLayout];
    [LocalizedProperty] public string ImportText => Instance[TranslationKey.Import];
    [LocalizedProperty] public string ExportText => Instance[TranslationKey.Export];
    [LocalizedProperty] public string CurrentSessionText => Instance[TranslationKey.CurrentSession];
    [LocalizedProperty] public string ResetAppConfigurationText => Instance[TranslationKey.ResetAppConfiguration];

    /// <summary>
    /// From here on, the groups keep the same shape: a one-line getter that indexes Instance with a
    /// key of the same stem. Nothing in these getters checks the returned value, so an empty or
    /// null string from the indexer is passed to the binding unchanged.
    /// </summary>
    [LocalizedProperty] public string BecomeReferralText => Instance[TranslationKey.BecomeReferral];
    [LocalizedProperty] public string SupportInfluencerText => Instance[TranslationKey.SupportInfluencer];
    [LocalizedProperty] public string AlreadyReferralText => Instance[TranslationKey.AlreadyReferral];
    [LocalizedProperty] public string ThanksForSupportText => Instance[TranslationKey.ThanksForSupport];
    [LocalizedProperty] public string CreateReferralCodeText => Instance[TranslationKey.CreateReferralCode];
    [LocalizedProperty] public string CreateYourOwnReferralCodeText => Instance[TranslationKey.CreateYourOwnReferralCode];
    [LocalizedProperty] public string YourCurrentReferralCodeText => Instance[TranslationKey.YourCurrentReferralCode];
    [LocalizedProperty] public string EnterReferralCodeText => Instance[TranslationKey.EnterReferralCode];
    [LocalizedProperty] public string MyReferralsText => Instance[TranslationKey.MyReferrals];
    [LocalizedProperty] public string UserIdText => Instance[TranslationKey.UserId];
    [LocalizedProperty] public string UsernameText => Instance[TranslationKey.Username];
    [LocalizedProperty] public string DateText => Instance[TranslationKey.Date];
    [LocalizedProperty] public string CopyUserIdText => Instance[TranslationKey.CopyUserId];

    /// <summary>
    /// Property names do not have to match their keys. A binding resolves the property name, while
    /// the getter resolves the key, so a rename on one side does not require a rename on the other.
    /// </summary>
    [LocalizedProperty] public string ActiveLicenseText => Instance[TranslationKey.ActiveLicense];
    [LocalizedProperty] public string PurchasedText => Instance[TranslationKey.Purchased];
    [LocalizedProperty] public string WillExpireText => Instance[TranslationKey.WillExpire];
    [LocalizedProperty] public string LicenseHistoryText => Instance[TranslationKey.LicenseHistory];
    [LocalizedProperty] public string LicenseTypeText => Instance[TranslationKey.LicenseType];
    [LocalizedProperty] public string PurchaseDateText => Instance[TranslationKey.PurchaseDate];
    [LocalizedProperty] public string ExpirationDateText => Instance[TranslationKey.ExpirationDate];

    /// <summary>
    /// Only the key name is used here, and no user data reaches these getters. Whatever the indexer
    /// returns for each key is what the bound label shows.
    /// </summary>
    [LocalizedProperty] public string AddConnectionText => Instance[TranslationKey.AddConnection];
    [LocalizedProperty] public string NameText => Instance[TranslationKey.Name];
    [LocalizedProperty] public string KeyText => Instance[TranslationKey.Key];
    [LocalizedProperty] public string SecretText => Instance[TranslationKey.Secret];
    /// <summary>
    /// PassPhaseText reads TranslationKey.PassPhase, and the two names must stay in step for the
    /// binding to find the text.
    /// </summary>
    [LocalizedProperty] public string PassPhaseText => Instance[TranslationKey.PassPhase];
    [LocalizedProperty] public string ActiveConnectionsText => Instance[TranslationKey.ActiveConnections];

    /// <summary>
    /// HostText, PortText, LoginText and PasswordText each read a separate key, so each can be
    /// translated independently of the others.
    /// </summary>
    [LocalizedProperty] public string AddProxyText => Instance[TranslationKey.AddProxy];
    [LocalizedProperty] public string ActiveProxyText => Instance[TranslationKey.ActiveProxy];
    [LocalizedProperty] public string HostText => Instance[TranslationKey.Host];
    [LocalizedProperty] public string PortText => Instance[TranslationKey.Port];
    [LocalizedProperty] public string LoginText => Instance[TranslationKey.Login];
    [LocalizedProperty] public string PasswordText => Instance[TranslationKey.Password];

    /// <summary>
    /// The appearance texts each have their own key, even where the wording might be shared. A
    /// translation can then differ per view without changing code.
    /// </summary>
    [LocalizedProperty] public string ApplicationThemeText => Instance[TranslationKey.ApplicationTheme];
    [LocalizedProperty] public string ThemePresetText => Instance[TranslationKey.ThemePreset];
    [LocalizedProperty] public string OrderBookAppearanceText => Instance[TranslationKey.OrderBookAppearance];
    [LocalizedProperty] public string ChartAppearanceText => Instance[TranslationKey.ChartAppearance];
    [LocalizedProperty] public string ScreenerAppearanceText => Instance[TranslationKey.ScreenerAppearance];
    [LocalizedProperty] public string WatchlistAppearanceText => Instance[TranslationKey.WatchlistAppearance];
    [LocalizedProperty] public string PresetText => Instance[TranslationKey.Preset];

    /// <summary>
    /// This is the last group of properties. It follows the same rules as the groups above, so a
    /// new limit label needs a new key and one more line in this pattern.
    /// </summary>
    [LocalizedProperty] public string VolumesText => Instance[TranslationKey.Volumes];
    [LocalizedProperty] public string FillLimitText => Instance[TranslationKey.FillLimit];
    [LocalizedProperty] public string FillClusterByLargestVolumeText => Instance[TranslationKey.FillClusterByLargestVolume];
    [LocalizedProperty] public string ClusterNotableLimitText => Instance[TranslationKey.ClusterNotableLimit];
    [LocalizedProperty] public string LargeLimitText => Instance[TranslationKey.LargeLimit];
    [LocalizedProperty] public string ExtraLargeLimitText => Instance[TranslationKey.ExtraLargeLimit];

    /// <summary>
    /// Holds a Language value for this object, separate from the key lookups above, which read only
    /// Instance.
    /// </summary>
    private Language language;
    /// <summary>
    /// Nullable because no callback may be set, so any code that invokes it must check for null
    /// first.
    /// </summary>
    private Action? changedCallback;
}
