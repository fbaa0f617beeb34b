/*
 * Defines the keys that name user-facing strings for localization, and pairs each key with its
 * default English wording through DefaultEnglishText from the imported attributes namespace.
 * SyncCrosshairs also carries DefaultEnglishTooltip. No member sets a value explicitly, so each
 * takes an int from its position: None is 0 and each later member is one more than the one before
 * it. Inserting or moving a member therefore renumbers every member below it. Many members share
 * identical wording, some pass a second string, some hold composite-format slots such as {0}, and
 * some carry no attribute at all.
 */
using JalbeDex.ApplicationCore.Localization.Attributes;

namespace JalbeDex.ApplicationCore.Localization.Enums
{
    /// <summary>
    /// No base type is given, so the underlying type is int and values run 0, 1, 2… in declaration
    /// order. No member sets its own value, so no two members share a number. Any int can still be
    /// cast to TranslationKey, so a value past the last member is a legal TranslationKey that names
    /// no member and has no attribute to read.
    /// </summary>
    public enum TranslationKey
    {
        /// <summary>
        /// None is value 0. default(TranslationKey), an unassigned TranslationKey field and a
        /// freshly allocated array slot therefore all equal None. It has no DefaultEnglishText,
        /// which keeps this empty default apart from the keys that carry wording; an attribute
        /// lookup on it finds nothing.
        /// </summary>
        None,
        /// <summary>
        /// Hello is value 1 and Apply is 2. The count goes on one per member: Change is 3, Upload
        /// 4, Description 5, AddWorkspace 6 and NewWorkspace 7. A member inserted above this point
        /// would make Hello 2 and push every later member up by one, so any number stored for these
        /// keys would then resolve to the previous member.
        /// </summary>
        [DefaultEnglishText("Hello")]
        Hello,
        [DefaultEnglishText("Apply")]
        Apply,
        [DefaultEnglishText("Change")]
        Change,
        [DefaultEnglishText("Upload")]
        Upload,
        [DefaultEnglishText("Description")]
        Description,
        [DefaultEnglishText("Add workspace")]
        AddWorkspace,
        [DefaultEnglishText("New workspace")]
        NewWorkspace,

        /// <summary>
        /// CreateNewChart is value 8 and the member after it is 9. Blank lines and comment lines
        /// between members take no value, so the gap above does not skip a number.
        /// </summary>
        [DefaultEnglishText("Create new chart")]
        CreateNewChart,
        [DefaultEnglishText("Placeholder9124")]
        Placeholder9124,
        /// <summary>
        /// CreateNewOrderBook is value 10, RenameWorkspace 11, Bookmark 12, Delete 13 and
        /// ChooseLanguage 14. Counting resumes after the blank line with NewChart at 15 and ends
        /// this stretch with Orders at 20.
        /// </summary>
        [DefaultEnglishText("Create new order book")]
        CreateNewOrderBook,
        [DefaultEnglishText("Rename workspace")]
        RenameWorkspace,
        [DefaultEnglishText("Bookmark")]
        Bookmark,
        [DefaultEnglishText("Delete")]
        Delete,
        [DefaultEnglishText("Choose Language")]
        ChooseLanguage,

        [DefaultEnglishText("New chart")]
        NewChart,
        [DefaultEnglishText("New order book")]
        NewOrderBook,
        [DefaultEnglishText("Watchlist")]
        Watchlist,
        [DefaultEnglishText("Assets")]
        Assets,
        [DefaultEnglishText("Positions")]
        Positions,
        [DefaultEnglishText("Orders")]
        Orders,

        /// <summary>
        /// The settings members from here to ProxyConnectionsConfigurationName hold values 21
        /// through 27 only because of their place in the list.
        /// AccountSettingsConfigurationGroupName is 21, ProfileConfigurationName 22 and
        /// ReferralConfigurationName 23. Text and name stay fixed if the block moves, but the
        /// numbers change.
        /// </summary>
        [DefaultEnglishText("Account settings")]
        AccountSettingsConfigurationGroupName,
        /// <summary>
        /// ProfileConfigurationName and the later Profile member both read Profile. Two members
        /// with equal wording are still two separate keys, so a search by the English string finds
        /// both and cannot tell which one was meant.
        /// </summary>
        [DefaultEnglishText("Profile")]
        ProfileConfigurationName,
        [DefaultEnglishText("Referral")]
        ReferralConfigurationName,
        [DefaultEnglishText("License")]
        LicenseConfigurationName,
        [DefaultEnglishText("Privacy")]
        PrivacyConfigurationName,
        [DefaultEnglishText("Exchanges")]
        ExchangesConfigurationName,
        [DefaultEnglishText("Proxy connections")]
        ProxyConnectionsConfigurationName,


        /// <summary>
        /// ApplicationSettingsConfigurationGroupName is value 28, right after
        /// ProxyConnectionsConfigurationName at 27. The two blank lines above it add no number, and
        /// LanguageConfigurationName closes this group at 31.
        /// </summary>
        [DefaultEnglishText("Application settings")]
        ApplicationSettingsConfigurationGroupName,
        /// <summary>
        /// Appearance is also the wording of OrderBookAppearance, ChartAppearance,
        /// ScreenerAppearance, WatchlistAppearance and AppearanceConfigurationGroupName. The
        /// members are distinct, so a translation keyed on one of them does not carry over to the
        /// others.
        /// </summary>
        [DefaultEnglishText("Appearance")]
        AppearanceConfigurationName,
        [DefaultEnglishText("Hotkeys")]
        HotkeysConfigurationName,
        [DefaultEnglishText("Language")]
        LanguageConfigurationName,


        /// <summary>
        /// OrderBookConfigurationGroupName is value 32, PresetConfigurationName 33,
        /// GenericConfigurationName 34 and ThemeConfigurationName 35. ChartConfigurationGroupName
        /// and ChartThemeConfigurationName follow at 36 and 37.
        /// </summary>
        [DefaultEnglishText("Order book settings")]
        OrderBookConfigurationGroupName,
        [DefaultEnglishText("Manage presets")]
        PresetConfigurationName,
        [DefaultEnglishText("Generic")]
        GenericConfigurationName,
        [DefaultEnglishText("Theme")]
        ThemeConfigurationName,

        [DefaultEnglishText("Chart settings")]
        ChartConfigurationGroupName,
        [DefaultEnglishText("Chart theme")]
        ChartThemeConfigurationName,

        /// <summary>
        /// LinesGroupName is value 38. The line tools after it each take the next number: TrendLine
        /// 39, TrendAngle 40, Ray 41, ExtendedLine 42, HorizontalLine 43, HorizontalRay 44,
        /// VerticalLine 45 and ParallelChannel 46.
        /// </summary>
        [DefaultEnglishText("Lines")]
        LinesGroupName,
        [DefaultEnglishText("Trend line")]
        TrendLine,
        [DefaultEnglishText("Trend angle")]
        TrendAngle,
        [DefaultEnglishText("Ray")]
        Ray,
        [DefaultEnglishText("Extended line")]
        ExtendedLine,
        [DefaultEnglishText("Horizontal line")]
        HorizontalLine,
        [DefaultEnglishText("Horizontal ray")]
        HorizontalRay,
        [DefaultEnglishText("Vertical line")]
        VerticalLine,
        /// <summary>
        /// The member name and its wording differ here: the name is ParallelChannel, while the text
        /// adds the word price. Enum.ToString and Enum.Parse work only with the name. Editing the
        /// quoted text leaves the name-based form untouched, whereas renaming the member changes
        /// what ToString returns.
        /// </summary>
        [DefaultEnglishText("Parallel price channel")]
        ParallelChannel,

        /// <summary>
        /// FibonacciGroupName is value 47 and FibRetracement 48. ShapesGroupName follows at 49, so
        /// the shape tools from Rectangle to Ellipse hold 50 through 60.
        /// </summary>
        [DefaultEnglishText("Fibonacci")]
        FibonacciGroupName,
        [DefaultEnglishText("Fib retracement")]
        FibRetracement,

        [DefaultEnglishText("Shapes")]
        ShapesGroupName,
        /// <summary>
        /// Rectangle shares its wording with RectangleTickRenderType, and Ellipse shares its
        /// wording with EllipseTickRenderType. The drawing tool and the order book tick style stay
        /// separate keys with separate values, so each can be translated on its own.
        /// </summary>
        [DefaultEnglishText("Rectangle")]
        Rectangle,
        [DefaultEnglishText("Triangle")]
        Triangle,
        [DefaultEnglishText("Circle")]
        Circle,
        [DefaultEnglishText("Arrow")]
        Arrow,
        [DefaultEnglishText("Up arrow")]
        UpArrow,
        [DefaultEnglishText("Down arrow")]
        DownArrow,
        [DefaultEnglishText("Trajectory")]
        Trajectory,
        [DefaultEnglishText("Polyline")]
        Polyline,
        [DefaultEnglishText("Arc")]
        Arc,
        [DefaultEnglishText("Curve")]
        Curve,
        [DefaultEnglishText("Ellipse")]
        Ellipse,

        /// <summary>
        /// MeasurerGroupName is value 61, PriceRange 62, DateRange 63 and DateAndPriceRange 64.
        /// CyclesGroupName, CyclicLines and SearchBar follow at 65, 66 and 67.
        /// </summary>
        [DefaultEnglishText("Measurer")]
        MeasurerGroupName,
        [DefaultEnglishText("Price range")]
        PriceRange,
        [DefaultEnglishText("Date range")]
        DateRange,
        [DefaultEnglishText("Date-price range")]
        DateAndPriceRange,

        [DefaultEnglishText("Cycles")]
        CyclesGroupName,
        [DefaultEnglishText("Cyclic lines")]
        CyclicLines,

        [DefaultEnglishText("Search bar")]
        SearchBar,

        /// <summary>
        /// Placeholder999 through Placeholder9993 hold values 68 to 71 and carry the same attribute
        /// text as Placeholder9124 at value 9. Five members therefore share one string, and that
        /// string cannot pick out any one of them.
        /// </summary>
        [DefaultEnglishText("Placeholder9124")]
        Placeholder999,
        [DefaultEnglishText("Placeholder9124")]
        Placeholder9991,
        [DefaultEnglishText("Placeholder9124")]
        Placeholder9992,
        [DefaultEnglishText("Placeholder9124")]
        Placeholder9993,


        /// <summary>
        /// Wallet is value 72. The account and order fields after it run in one stretch up to
        /// Leverage at 93, so Asset is 73 and TotalProfit is 74.
        /// </summary>
        [DefaultEnglishText("Wallet")]
        Wallet,
        [DefaultEnglishText("Asset")]
        Asset,
        /// <summary>
        /// TotalProfit and UnrealizedPnl are shown with the abbreviation PnL, not with their member
        /// names. The name is only the key, and the visible wording is whatever this attribute
        /// holds.
        /// </summary>
        [DefaultEnglishText("Total PnL")]
        TotalProfit,
        [DefaultEnglishText("Total fee")]
        TotalFee,
        [DefaultEnglishText("Unrealized PnL")]
        UnrealizedPnl,
        [DefaultEnglishText("Balance")]
        Balance,
        [DefaultEnglishText("Available")]
        Available,
        [DefaultEnglishText("Unavailable")]
        Unavailable,
        [DefaultEnglishText("Symbol")]
        Symbol,
        /// <summary>
        /// OrderStatus reads only Status and OrderType reads only Type. The short form is the same
        /// text used for a later status column header, so the two cannot be told apart by wording
        /// alone.
        /// </summary>
        [DefaultEnglishText("Status")]
        OrderStatus,
        [DefaultEnglishText("Type")]
        OrderType,
        [DefaultEnglishText("Side")]
        Side,
        [DefaultEnglishText("Market")]
        Market,
        [DefaultEnglishText("Account type")]
        AccountType,
        [DefaultEnglishText("Price")]
        Price,
        [DefaultEnglishText("Quantity")]
        Quantity,
        [DefaultEnglishText("Entry price")]
        EntryPrice,
        [DefaultEnglishText("Liquidation price")]
        LiquidationPrice,
        [DefaultEnglishText("Margin type")]
        MarginType,
        [DefaultEnglishText("Exchange type")]
        ExchangeType,
        [DefaultEnglishText("Market price")]
        MarketPrice,
        [DefaultEnglishText("Leverage")]
        Leverage,

        //Profile
        [DefaultEnglishText("Profile")]
        Profile,
        /// <summary>
        /// Counting on from Leverage at 93, the Profile member above is 94. That makes EditProfile
        /// 95, Avatar 96 and DescribeYourself 97.
        /// </summary>
        [DefaultEnglishText("Edit profile")]
        EditProfile,
        [DefaultEnglishText("Avatar")]
        Avatar,
        [DefaultEnglishText("Describe yourself")]
        DescribeYourself,

        //Referral System
        [DefaultEnglishText("Become a referral")]
        BecomeReferral,
        [DefaultEnglishText("Support the influencer")]
        SupportInfluencer,
        [DefaultEnglishText("You are already a referral")]
        AlreadyReferral,
        [DefaultEnglishText("Thanks for support!")]
        ThanksForSupport,
        [DefaultEnglishText("Create a referral code")]
        CreateReferralCode,
        [DefaultEnglishText("Create your own referral code")]
        CreateYourOwnReferralCode,
        [DefaultEnglishText("Your current referral code")]
        YourCurrentReferralCode,
        [DefaultEnglishText("Enter a referral code")]
        EnterReferralCode,
        [DefaultEnglishText("My referrals")]
        MyReferrals,
        /// <summary>
        /// UserId shows the two letters ID while its name spells out user id. The visible label and
        /// the key are independent, which lets the wording change without renaming the member.
        /// </summary>
        [DefaultEnglishText("ID")]
        UserId,
        [DefaultEnglishText("Username")]
        Username,
        [DefaultEnglishText("Date")]
        Date,
        [DefaultEnglishText("Copy user ID")]
        CopyUserId,


        //License
        [DefaultEnglishText("Active license")]
        ActiveLicense,
        /// <summary>
        /// The four license kinds sit next to each other in the order active, partner, free,
        /// premium. Their numbers are consecutive only because of this placement, and a new kind
        /// put anywhere but the end of the list renumbers every later key.
        /// </summary>
        [DefaultEnglishText("Partner license")]
        PartnerLicense,
        [DefaultEnglishText("Free license")]
        FreeLicense,
        [DefaultEnglishText("Premium license")]
        PremiumLicense,
        [DefaultEnglishText("Purchased")]
        Purchased,
        [DefaultEnglishText("Will expire")]
        WillExpire,
        [DefaultEnglishText("License history")]
        LicenseHistory,
        [DefaultEnglishText("License type")]
        LicenseType,
        [DefaultEnglishText("Purchase date")]
        PurchaseDate,
        [DefaultEnglishText("Expiration date")]
        ExpirationDate,

        //Connections
        [DefaultEnglishText("Add connection")]
        AddConnection,
        /// <summary>
        /// Name, Key, Secret and PassPhase are labels for input fields. They hold only wording; no
        /// value for any field is stored in this enum.
        /// </summary>
        [DefaultEnglishText("Name")]
        Name,
        [DefaultEnglishText("Key")]
        Key,
        [DefaultEnglishText("Secret")]
        Secret,
        [DefaultEnglishText("Pass phase")]
        PassPhase,
        [DefaultEnglishText("Active connections")]
        ActiveConnections,


        [DefaultEnglishText("Theme preset")]
        ThemePreset,
        //Order book appearance
        [DefaultEnglishText("Appearance")]
        OrderBookAppearance,
        /// <summary>
        /// Text is the wording of this member and also of ChartText, SpreadsheetText, PnlText and
        /// TradePanelText. Each of those is a separate key, so one translation does not cover the
        /// rest.
        /// </summary>
        [DefaultEnglishText("Text")]
        Text,
        [DefaultEnglishText("Grid")]
        Grid,
        [DefaultEnglishText("Background")]
        Background,
        [DefaultEnglishText("Tick line")]
        TickLine,
        [DefaultEnglishText("Highlighted row")]
        HighlightedRow,
        /// <summary>
        /// RulerBorder shows the words Arrow border. The name and the wording differ, and only the
        /// wording is affected by edits to the attribute string.
        /// </summary>
        [DefaultEnglishText("Arrow border")]
        RulerBorder,
        /// <summary>
        /// Bid and BestBid both read Bid, and Ask and BestAsk both read Ask. The pairs differ only
        /// by name and value, so a reverse lookup from the text Bid has two candidates.
        /// </summary>
        [DefaultEnglishText("Bid")]
        Bid,
        [DefaultEnglishText("Ask")]
        Ask,
        [DefaultEnglishText("Bid")]
        BestBid,
        [DefaultEnglishText("Ask")]
        BestAsk,
        /// <summary>
        /// BidVolume and BestBidVolume share the text Bid volume. In the same way, AskVolume and
        /// BestAskVolume share Ask volume.
        /// </summary>
        [DefaultEnglishText("Bid volume")]
        BidVolume,
        [DefaultEnglishText("Bid volume")]
        BestBidVolume,
        [DefaultEnglishText("Ask volume")]
        AskVolume,
        [DefaultEnglishText("Ask volume")]
        BestAskVolume,
        [DefaultEnglishText("Large volume")]
        OrderBookLargeVolume,
        [DefaultEnglishText("XLarge volume")]
        OrderBookExtraLargeVolume,


        //Chart appearance
        [DefaultEnglishText("Appearance")]
        ChartAppearance,
        /// <summary>
        /// ChartBackground reads Background, the same as Background, SpreadsheetBackground,
        /// TradePanelBackground and ChartTradingPanelBackground. ChartGrid and ChartText likewise
        /// repeat the wording of Grid and Text.
        /// </summary>
        [DefaultEnglishText("Background")]
        ChartBackground,
        [DefaultEnglishText("Crosshair label")]
        ChartCrosshair,
        [DefaultEnglishText("Grid")]
        ChartGrid,
        [DefaultEnglishText("Line")]
        ChartLine,
        [DefaultEnglishText("Text")]
        ChartText,
        [DefaultEnglishText("Candlestick high")]
        ChartCandleHigh,
        [DefaultEnglishText("Candlestick low")]
        ChartCandleLow,
        [DefaultEnglishText("Falling volume")]
        ChartFallingVolume,
        [DefaultEnglishText("Rising volume")]
        ChartRisingVolume,
        [DefaultEnglishText("Main marker")]
        ChartMarkerMain,
        [DefaultEnglishText("Stroke marker")]
        ChartMarkerStroke,
        [DefaultEnglishText("Tick border marker")]
        ChartTickBorder,

        [DefaultEnglishText("Preset")]
        Preset,
        [DefaultEnglishText("Volumes")]
        Volumes,
        [DefaultEnglishText("Fill limit")]
        FillLimit,
        [DefaultEnglishText("Large limit")]
        LargeLimit,
        [DefaultEnglishText("XLarge limit")]
        ExtraLargeLimit,

        [DefaultEnglishText("Ticks")]
        Ticks,
        [DefaultEnglishText("Visible tick volume")]
        VisibleTickVolume,
        /// <summary>
        /// The attribute string may contain punctuation such as the hyphens in Sum-up. The string
        /// is used as written, so the key name and the shown text do not have to resemble each
        /// other.
        /// </summary>
        [DefaultEnglishText("Sum-up time period")]
        SumUpPeriod,

        [DefaultEnglishText("Cluster")]
        Cluster,
        [DefaultEnglishText("Cluster fill limit")]
        ClusterFillLimit,
        [DefaultEnglishText("Cluster time interval")]
        ClusterTimeInterval,

        [DefaultEnglishText("Style")]
        Style,
        [DefaultEnglishText("Show blank ticks")]
        ShowBlankTicks,
        [DefaultEnglishText("Show tick lines")]
        ShowTicksLine,
        [DefaultEnglishText("Thousands reduction")]
        ThousandsReduction,
        [DefaultEnglishText("Use dollar mode")]
        UseDollarMode,

        [DefaultEnglishText("Show screener pairs")]
        TranslationKeyNotUsed1,
        [DefaultEnglishText("Show ruler")]
        ShowRuler,
        [DefaultEnglishText("Stop order range")]
        StopOrderRange,



        /// <summary>
        /// RevertHotkeysText, RevertHotkeysTooltip and RevertHotkeysHeader are declared one after
        /// another. The tooltip wording states that the revert also clears press counts, not only
        /// bindings.
        /// </summary>
        [DefaultEnglishText("Revert hotkeys to default")]
        RevertHotkeysText,
        [DefaultEnglishText("Reset every hotkey to its built-in default. This clears every custom binding and press count.")]
        RevertHotkeysTooltip,
        [DefaultEnglishText("Revert hotkeys to default?")]
        RevertHotkeysHeader,

        [DefaultEnglishText("Order book hotkeys")]
        OrderBookHotkeys,
        /// <summary>
        /// The action labels here run in one block and their hint texts run in a later block
        /// starting with IncreasePrecisionHint. BuyAction and BuyHint are therefore many numbers
        /// apart. Adding 1 to an Action value does not give its Hint; only the shared name stem
        /// links them.
        /// </summary>
        [DefaultEnglishText("Buy")]
        BuyAction,
        [DefaultEnglishText("Set stop loss or take profit")]
        SetStopLossTakeProfitAction,
        [DefaultEnglishText("Remove Hovered Limit")]
        RemoveHoveredLimitAction,
        [DefaultEnglishText("Remove All Limits")]
        RemoveAllLimitsLocalAction,
        [DefaultEnglishText("Remove All Positions")]
        RemoveAllPositionsLocalAction,
        [DefaultEnglishText("Place a limit buy order in spread")]
        PlaceLimitOrderInSpreadBuyAction,
        [DefaultEnglishText("Place a limit sell order in spread")]
        PlaceLimitOrderInSpreadSellAction,
        [DefaultEnglishText("Reverse position")]
        ReversePositionAction,
        [DefaultEnglishText("Place buy stop-limit level orders")]
        PlaceBuyStopLimitOrdersAction,
        [DefaultEnglishText("Place buy stop-market level orders")]
        PlaceBuyStopMarketOrdersAction,
        [DefaultEnglishText("Set level and disable global market maker detection")]
        SetLevelAction,
        [DefaultEnglishText("Remove all levels")]
        RemoveAllLevelsAction,
        [DefaultEnglishText("Toggle trading unit (Base or Quote)")]
        ToggleTradingUnitAction,
        /// <summary>
        /// TradingQuantity1Action through TradingQuantity5Action differ only in the digit. Their
        /// hints appear later in the same 1-to-5 order. A sixth entry added at the end of each run
        /// would renumber every key after each insertion point.
        /// </summary>
        [DefaultEnglishText("Set trading quantity 1 as hovered")]
        TradingQuantity1Action,
        [DefaultEnglishText("Set trading quantity 2 as hovered")]
        TradingQuantity2Action,
        [DefaultEnglishText("Set trading quantity 3 as hovered")]
        TradingQuantity3Action,
        [DefaultEnglishText("Set trading quantity 4 as hovered")]
        TradingQuantity4Action,
        [DefaultEnglishText("Set trading quantity 5 as hovered")]
        TradingQuantity5Action,
        /// <summary>
        /// IncreasePrecisionAction sits with the actions while IncreasePrecisionHint opens the
        /// hints block. The matching DecreasePrecisionHint and DecreasePrecisionAction near the end
        /// are declared hint first. Within a pair, declaration order does not say which member is
        /// the action.
        /// </summary>
        [DefaultEnglishText("Increase price precision")]
        IncreasePrecisionAction,
        [DefaultEnglishText("Increase price cluster interval")]
        IncreaseClusterIntervalAction,

        /// <summary>
        /// This text and the one after it are full sentences, though the member names end in
        /// Hotkeys. Whatever displays them gets the long wording as written here.
        /// </summary>
        [DefaultEnglishText("Step by step increase of the cluster time period by clicking on the tick cluster")]
        TickerClusterHotkeys,
        [DefaultEnglishText("Step by step increase of the tick price grouping by clicking on the tick line/order book")]
        TradeTicksHotkeys,

        [DefaultEnglishText("Chart hotkeys")]
        ChartHotkeys,
        [DefaultEnglishText("Send signal in Telegram")]
        OpenSendSignalPopupAction,
        [DefaultEnglishText("Cancel drawing without saving a figure")]
        CancelDrawingAction,
        [DefaultEnglishText("Delete last drawn part of the figure")]
        DeleteLastDrawnPart,
        [DefaultEnglishText("Undo figure drawing")]
        UndoDrawingAction,
        [DefaultEnglishText("Redo figure drawing")]
        RedoDrawingAction,
        [DefaultEnglishText("Delete hovered figure")]
        DeleteDrawingAction,
        [DefaultEnglishText("Save chart image to clipboard")]
        SaveChartImageAction,



        /// <summary>
        /// IncreasePrecisionHint is the first member of the run of hint texts that mirrors the
        /// action run above. The mirror is not kept strictly: some actions in that run have no hint
        /// here, and some hints here have no action in that run.
        /// </summary>
        [DefaultEnglishText("Increases the minimum price fraction on the order book columns")]
        IncreasePrecisionHint,
        [DefaultEnglishText("Places a buy market or limit order and calculates stop loss and take profit depending on your settings")]
        BuyHint,
        [DefaultEnglishText("Calculates take profit and stop loss depending on your RRR configuration and current position(s)")]
        SetStopLossTakeProfitHint,
        [DefaultEnglishText("Removes every limit order within the hovered price above or below limit")]
        RemoveHoveredLimitHint,
        [DefaultEnglishText("Removes only local limit order type instruments")]
        RemoveAllLimitsLocalHint,
        /// <summary>
        /// The \n escape inside this C# string becomes a real line break, so the default English
        /// text is two lines: one for the case with positions and one for the case without.
        /// </summary>
        [DefaultEnglishText("Places market sell orders when you have positions\nPlaces buy limit orders when you do not have positions")]
        RemoveAllPositionsLocalHint,
        [DefaultEnglishText("Places a buy marker order within the spread one step below the best bid")]
        PlaceLimitOrderInSpreadBuyHint,
        [DefaultEnglishText("Places a sell marker order within the spread one step above the best ask")]
        PlaceLimitOrderInSpreadSellHint,
        /// <summary>
        /// Again a single \n splits the text into two lines, the first about long or short
        /// positions and the second comparing the action to closing a position and placing a market
        /// order.
        /// </summary>
        [DefaultEnglishText("Acts differently depending on whether position is long or short\nSimilar to clicking close position and place reserved market order")]
        ReversePositionHint,
        /// <summary>
        /// Each of the two lines separated by \n covers one position side. The step counts inside
        /// are plain text; nothing in this enum ties them to a setting or constant.
        /// </summary>
        [DefaultEnglishText("If you have long position opens new level with stop-market orders for price levels 45 steps above current price.\nIf you have short position opens new level with stop-market orders for price levels 45 steps below current price.")]
        PlaceBuyStopMarketOrdersHint,
        [DefaultEnglishText("If you have long position opens new level with stop-limit orders for price levels 1-12 steps above current price.\nIf you have short position opens new level with stop-limit orders for price levels 1-12 steps below current price.")]
        PlaceBuyStopLimitOrdersHint,
        /// <summary>
        /// The \n escape splits this hint into a first line about where the level is placed and a
        /// second about linking and market maker detection.
        /// </summary>
        [DefaultEnglishText("Sets level at order hovered or at the current price in the middle of spread if no active orders.\nMakes link with the nesting exchange and turns off global market maker detection (permanently)")]
        SetLevelHint,
        [DefaultEnglishText("Removes every level, both local & nested, globally.")]
        RemoveAllLevelsHint,
        /// <summary>
        /// These five hints follow the same order as TradingQuantity1Action to
        /// TradingQuantity5Action. Each text differs only in its digit and in the plural pairs for
        /// counts above one.
        /// </summary>
        [DefaultEnglishText("Sets your existing position's quantity at order hovered as 1 trading pair.")]
        TradingQuantity1Hint,
        [DefaultEnglishText("Sets your existing position's quantity at order hovered as 2 trading pairs.")]
        TradingQuantity2Hint,
        [DefaultEnglishText("Sets your existing position's quantity at order hovered as 3 trading pairs.")]
        TradingQuantity3Hint,
        [DefaultEnglishText("Sets your existing position's quantity at order hovered as 4 trading pairs.")]
        TradingQuantity4Hint,
        [DefaultEnglishText("Sets your existing position's quantity at order hovered as 5 trading pairs.")]
        TradingQuantity5Hint,
        [DefaultEnglishText("XXX/YYY")]
        ToggleTradingUnitHint,
        /// <summary>
        /// Four \n escapes give this text five lines. DecreaseClusterIntervalHint further down
        /// carries exactly the same string, so both keys show identical default English text.
        /// </summary>
        [DefaultEnglishText("Increases the time distance between the closest trades with the same side\nEqual&Less than 0.05 - Same ms\nEqual&Less than 1 - One tenth of the second\nEqual&Less than 2 - Same second\net cetera..")]
        IncreaseClusterIntervalHint,
        [DefaultEnglishText("XXX/YYY")]
        OpenSendSignalPopupHint,
        [DefaultEnglishText("XXX/YYY")]
        SaveChartImageHint,
        [DefaultEnglishText("XXX/YYY")]
        CancelDrawingHint,
        [DefaultEnglishText("XXX/YYY")]
        UndoDrawingHint,
        [DefaultEnglishText("XXX/YYY")]
        RedoDrawingHint,
        [DefaultEnglishText("XXX/YYY")]
        DeleteDrawingHint,




        /// <summary>
        /// The short text V24h is an abbreviation kept as written. The key name describes it, but
        /// only the attribute string is what is shown.
        /// </summary>
        [DefaultEnglishText("V24h")]
        WatchlistVolume24HChangeShort,



        [DefaultEnglishText("Configuration")]
        Configuration,


        /// <summary>
        /// OneMinute through OneYear are declared in ascending duration, yet OneSecond,
        /// FifteenMinutes, the seconds members and ThirtySeconds come much later in the list.
        /// Sorting these keys by value therefore does not sort them by duration. For example,
        /// OneSecond has a higher value than OneYear.
        /// </summary>
        [DefaultEnglishText("1m")]
        OneMinute,
        [DefaultEnglishText("3m")]
        ThreeMinutes,
        [DefaultEnglishText("5m")]
        FiveMinutes,
        [DefaultEnglishText("30m")]
        ThirtyMinutes,
        [DefaultEnglishText("1h")]
        OneHour,
        [DefaultEnglishText("2h")]
        TwoHours,
        [DefaultEnglishText("4h")]
        FourHours,
        [DefaultEnglishText("6h")]
        SixHours,
        [DefaultEnglishText("8h")]
        EightHours,
        [DefaultEnglishText("12h")]
        TwelveHours,
        [DefaultEnglishText("1d")]
        OneDay,
        [DefaultEnglishText("3d")]
        ThreeDays,
        [DefaultEnglishText("1w")]
        OneWeek,
        /// <summary>
        /// OneMonth reads 1mo while OneMinute reads 1m. The two labels differ only by the trailing
        /// o, so a text comparison must match the whole string and not a prefix.
        /// </summary>
        [DefaultEnglishText("1mo")]
        OneMonth,
        [DefaultEnglishText("1y")]
        OneYear,


        [DefaultEnglishText("Remove every figure from the chart")]
        RemoveAllFigures,
        [DefaultEnglishText("Draws a ruler on the chart")]
        DrawRulerAction,

        //Indicators
        [DefaultEnglishText("Bars")]
        Bars,

        //Fllters
        [DefaultEnglishText("Create")]
        Create,
        [DefaultEnglishText("Clear")]
        Clear,
        /// <summary>
        /// Filters is also the wording of ScreenerFilters and WatchlistFilters. Each of the three
        /// is its own key with its own value.
        /// </summary>
        [DefaultEnglishText("Filters")]
        Filters,
        [DefaultEnglishText("Applied")]
        Applied,

        //Currency pair lists
        [DefaultEnglishText("New watchlist")]
        NewWatchlist,

        //Indicators
        [DefaultEnglishText("MACD")]
        MACD,
        /// <summary>
        /// MACD and NATR use their all-capital names as their text. Enum names are case-sensitive
        /// in Enum.Parse unless ignoreCase is passed, so MACD and Macd would not match by default.
        /// </summary>
        [DefaultEnglishText("NATR")]
        NATR,


        //Horizontal Volumes
        [DefaultEnglishText("Horizontal volume")]
        HorizontalVolume,

        //Proxy
        [DefaultEnglishText("Add proxy")]
        AddProxy,
        [DefaultEnglishText("Active proxies")]
        ActiveProxy,
        [DefaultEnglishText("Host")]
        Host,
        [DefaultEnglishText("Port")]
        Port,
        [DefaultEnglishText("Login")]
        Login,
        [DefaultEnglishText("Password")]
        Password,

        //Sounds
        [DefaultEnglishText("Sounds")]
        SoundsConfigurationName,
        /// <summary>
        /// The header text contains the extension .wav in parentheses. The text is only a label; no
        /// file filter is defined in this enum.
        /// </summary>
        [DefaultEnglishText("Browse (.wav)")]
        SoundsHeaderText,
        [DefaultEnglishText("Browse")]
        BrowseText,
        [DefaultEnglishText("Signal level sound")]
        SignalLevelSound,
        /// <summary>
        /// The three notification texts that start here each end with plug in. They are declared
        /// next to each other, and each is a separate key.
        /// </summary>
        [DefaultEnglishText("Test set level plug in")]
        SetLevelActionNotification,
        [DefaultEnglishText("Test set StopLossTakeProfit plug in")]
        SetStopLossTakeProfitActionNotification,
        [DefaultEnglishText("Test set signal plug in")]
        SetSignalActionNotification,


        [DefaultEnglishText("Play test sound")]
        Deprecated_01,
        [DefaultEnglishText("Play sound")]
        Deprecated_02,

        [DefaultEnglishText("Add To Watchlist Group")]
        AddToWatchlistGroupText,
        [DefaultEnglishText("Remove All Watchlist Groups")]
        RemoveAllWatchlistGroups,
        /// <summary>
        /// NoneWatchlistGroup has the wording None, while the None member at value 0 has no
        /// attribute at all. Despite the similar names, the two are different keys with different
        /// values.
        /// </summary>
        [DefaultEnglishText("None")]
        NoneWatchlistGroup,
        [DefaultEnglishText("Watchlist group")]
        WatchlistGroup,

        //Order book tick style rendering
        [DefaultEnglishText("Tick render type")]
        TickRenderType,
        [DefaultEnglishText("Ellipse")]
        EllipseTickRenderType,
        [DefaultEnglishText("Rectangle")]
        RectangleTickRenderType,

        //Order book cluster style rendering
        [DefaultEnglishText("Cluster notable limit")]
        ClusterNotableLimit,
        /// <summary>
        /// TickClusterRenderType shares the text Tick render type with TickRenderType.
        /// OpacityTickClusterRenderType and FillTickClusterRenderType are options declared right
        /// after it, and OpacityWithFillClusterRenderType sits far away in the run of members
        /// without attributes.
        /// </summary>
        [DefaultEnglishText("Tick render type")]
        TickClusterRenderType,
        [DefaultEnglishText("Opacity")]
        OpacityTickClusterRenderType,
        [DefaultEnglishText("Fill")]
        FillTickClusterRenderType,

        //Order Book controls
        [DefaultEnglishText("Order bokk control hotkeys")]
        OrderBookControlHotkeys,
        /// <summary>
        /// The action and hint for full screen mode are adjacent here. This is unlike the large
        /// order book action run, where actions and hints are separated.
        /// </summary>
        [DefaultEnglishText("Toggle full screen mode")]
        ToggleFullScreenModeAction,
        [DefaultEnglishText("Toggles full screen mode")]
        ToggleFullScreenModeHint,



        //Indicators
        [DefaultEnglishText("Indicators")]
        Indicators,
        /// <summary>
        /// OneSecond comes after the indicators heading, long after the other timeframe members.
        /// Its value is greater than OneYear's, so code that walks timeframes by value would meet
        /// it out of order.
        /// </summary>
        [DefaultEnglishText("1s")]
        OneSecond,

        //Theme selector
        [DefaultEnglishText("Application theme")]
        ApplicationTheme,

        /// <summary>
        /// Dark and Light themes sit here, while NavyApplicationTheme to
        /// HighContrastApplicationTheme and NeonAbyssApplicationTheme to LimestoneApplicationTheme
        /// are declared far later. Theme keys do not form one contiguous value range.
        /// </summary>
        [DefaultEnglishText("Dark")]
        DarkApplicationTheme,
        [DefaultEnglishText("Light")]
        LightApplicationTheme,

        //Density control
        [DefaultEnglishText("Place market orders percent")]
        DensityChangePlaceMarketOrderPercent,
        [DefaultEnglishText("Change signal percent")]
        DensityChangeSignalPercent,
        [DefaultEnglishText("Test density stop market buy plug in")]
        DensityStopMarketBuyActionNotification,
        [DefaultEnglishText("Test density notify plug in")]
        DensityNotifyActionNotification,
        /// <summary>
        /// One \n splits this hint into two lines. The sell counterpart, DensityStopMarketSellHint,
        /// says the same on one line with a comma instead of the line break.
        /// </summary>
        [DefaultEnglishText("Places market buy once price reaches the specified distance over density relative to your settings\nThen resets state")]
        DensityStopMarketBuyHint,
        [DefaultEnglishText("Notifies when price reaches the specified distance over or below density relative to your settings")]
        DensityNotifyHint,
        [DefaultEnglishText("Density stop market buy")]
        DensityStopMarketBuyAction,
        [DefaultEnglishText("Density notify")]
        DensityNotifyAction,



        //Screener
        [DefaultEnglishText("Screener")]
        Screener,
        /// <summary>
        /// ScreenerConfigurationGroupName and ScreenerFiltersConfigurationName carry the same text.
        /// A visible label cannot show which of the two keys produced it.
        /// </summary>
        [DefaultEnglishText("Screener filters settings")]
        ScreenerConfigurationGroupName,
        [DefaultEnglishText("Screener filters settings")]
        ScreenerFiltersConfigurationName,

        [DefaultEnglishText("Filters")]
        ScreenerFilters,
        [DefaultEnglishText("Minimal volume")]
        ScreenerMinimalVolume,
        [DefaultEnglishText("Max distance from spread")]
        ScreenerMaxDistanceFromSpread,
        [DefaultEnglishText("Lifetime of volumes")]
        ScreenerVolumeLiveTimeSeconds,
        [DefaultEnglishText("Medium quantity threshold")]
        ScreenerMediumQuantityThreshold,
        [DefaultEnglishText("Large quantity threshold")]
        ScreenerLargeQuantityThreshold,
        [DefaultEnglishText("Filtered currency pairs")]
        ScreenerFilteredCurrencyPairs,
        [DefaultEnglishText("Add new pair")]
        ScreenerAddFilteredCurrencyPair,

        [DefaultEnglishText("Apply screener filters?")]
        ScreenerAppliedFilteredCurrencyPairs,
        /// <summary>
        /// Small, Medium and Large are consecutive here. Their order in value follows their size
        /// only because of how they are declared.
        /// </summary>
        [DefaultEnglishText("Small")]
        Small,
        [DefaultEnglishText("Medium")]
        Medium,
        [DefaultEnglishText("Large")]
        Large,

        //Configuration
        [DefaultEnglishText("Instruments")]
        InstrumentsConfigurationGroupName,
        /// <summary>
        /// InstrumentsConfigurationOrderbook reads Orders, the same as the Orders member and
        /// ShowOrders. The name mentions the order book, but the shown text is what this attribute
        /// sets.
        /// </summary>
        [DefaultEnglishText("Orders")]
        InstrumentsConfigurationOrderbook,
        [DefaultEnglishText("Chart")]
        InstrumentsConfigurationChart,
        [DefaultEnglishText("Watchlist")]
        InstrumentsConfigurationWatchlist,
        [DefaultEnglishText("Screener")]
        InstrumentsConfigurationScreener,


        [DefaultEnglishText("Stop orders")]
        StopOrderConfiguration,
        [DefaultEnglishText("Show grid")]
        ShowGrid,


        [DefaultEnglishText("Reset instruments to default?")]
        ResetWatchlistPresetsHeader,

        /// <summary>
        /// This single sentence is the body paired with ResetWatchlistPresetsHeader above it and
        /// ResetWatchlistTooltip below it. All three sit next to each other.
        /// </summary>
        [DefaultEnglishText("Resetting instruments will only restore their filters to default, and does not affect the amount of filters.")]
        ResetWatchlistPresetsText,
        [DefaultEnglishText("Reset to default")]
        ResetWatchlistTooltip,



        [DefaultEnglishText("Close all positions")]
        CloseAllPositions,
        /// <summary>
        /// CloseAllPositions and CloseAllPositionsHint are adjacent. The hint text uses spaces
        /// around the slash in start / stop, and that spacing is part of the string.
        /// </summary>
        [DefaultEnglishText("Check the checkbox to start / stop performing action(s).")]
        CloseAllPositionsHint,




        //Screener / Instruments / Generator
        [DefaultEnglishText("Set of instruments")]
        SetOfInstruments,
        [DefaultEnglishText("Generated instruments")]
        GeneratedPresetConfiguration,

        [DefaultEnglishText("Klines limit")]
        KlinesLimit,
        [DefaultEnglishText("Base value multiplier")]
        BaseValueMultiplier,

        [DefaultEnglishText("Calculation type")]
        CalculationType,
        [DefaultEnglishText("Base value")]
        BaseValue,

        [DefaultEnglishText("Default trading quantities")]
        DefaultTradeQuantities,
        [DefaultEnglishText("Default trading quantity")]
        DefaultTradeQuantity,

        [DefaultEnglishText("Share configuration")]
        ShareConfiguration,
        [DefaultEnglishText("Share workspace layout")]
        ShareWorkspaceLayout,
        [DefaultEnglishText("Import")]
        Import,
        [DefaultEnglishText("Export")]
        Export,
        [DefaultEnglishText("Current session")]
        CurrentSession,

        [DefaultEnglishText("Reset app configuration")]
        ResetAppConfiguration,

        /// <summary>
        /// MedianOperationType and AverageOperationType are adjacent, but MaxOperationType is
        /// declared much later. The operation-type keys do not share one contiguous value range.
        /// </summary>
        [DefaultEnglishText("Median")]
        MedianOperationType,
        [DefaultEnglishText("Average")]
        AverageOperationType,

        [DefaultEnglishText("Reset this field to default")]
        ResetFieldToDefaultHint,
        [DefaultEnglishText("Reset all fields to default")]
        ResetAllFieldsToDefaultHint,

        //Automatic calculation
        [DefaultEnglishText("Auto")]
        Auto,


        //NEW_THEMES
        [DefaultEnglishText("Navy")]
        NavyApplicationTheme,
        [DefaultEnglishText("Creamy")]
        CreamyApplicationTheme,
        [DefaultEnglishText("Grayscale")]
        GrayscaleApplicationTheme,
        [DefaultEnglishText("High Contrast")]
        HighContrastApplicationTheme,
        /// <summary>
        /// BidCluster and AskCluster sit inside the block that the existing theme comment heads.
        /// They belong to the same declared block only by position, which has no effect on their
        /// values beyond ordering.
        /// </summary>
        [DefaultEnglishText("Bid cluster")]
        BidCluster,
        [DefaultEnglishText("Ask cluster")]
        AskCluster,

        [DefaultEnglishText("Enable magnet")]
        EnableMagnet,

        [DefaultEnglishText("Increase multiplier modifier value")]
        IncreaseBaseValueModifierAction,
        [DefaultEnglishText("Increases the multiplier modifier value for base dynamic calculation type")]
        IncreaseBaseValueModifierHint,

        [DefaultEnglishText("Font size")]
        FontSize,

        [DefaultEnglishText("Toggle magnet")]
        ToggleMagnet,
        [DefaultEnglishText("Order filled sound")]
        OrderFilledSound,

        /// <summary>
        /// Here the action, its hint and its notification text are three adjacent keys. Their
        /// values are consecutive, which is not true of the earlier action and hint runs.
        /// </summary>
        [DefaultEnglishText("Buy by position quantity")]
        BuyByPositionQuantityAction,
        [DefaultEnglishText("Buy using my existing position's quantity")]
        BuyByPositionQuantityHint,
        [DefaultEnglishText("Buy by position quantity action")]
        BuyByPositionQuantityActionNotification,

        //Currency pair search bar
        [DefaultEnglishText("Toggle symbol search")]
        ToggleSymbolSearchAction,
        [DefaultEnglishText("Toggles symbol search for the actively hovered tab")]
        ToggleSymbolSearchHint,

        [DefaultEnglishText("Exchange availability")]
        ExchangeAvailability,
        [DefaultEnglishText("Available exchanges")]
        AvailableExchanges,
        [DefaultEnglishText("Ruler")]
        RulerBackground,

        /// <summary>
        /// TickBid and TickAsk read Rising tick outline and Falling tick outline. TickOutlineBid
        /// and TickOutlineAsk near the end carry exactly the same two strings.
        /// </summary>
        [DefaultEnglishText("Rising tick outline")]
        TickBid,
        [DefaultEnglishText("Falling tick outline")]
        TickAsk,

        //Order Book controls
        [DefaultEnglishText("Shadow")]
        OrderShadow,
        [DefaultEnglishText("Rising order outline")]
        OrderBid,
        [DefaultEnglishText("Falling order outline")]
        OrderAsk,

        [DefaultEnglishText("Level outline")]
        ClusterBorder,
        [DefaultEnglishText("Level")]
        OrderBookLevel,
        [DefaultEnglishText("Triggered level")]
        OrderBookTriggeredLevel,
        /// <summary>
        /// The four position members read rising line, falling line and two breakeven labels. Their
        /// names say Long, Short, Profit and Loss, so the name does not describe the shown wording.
        /// </summary>
        [DefaultEnglishText("Position rising line")]
        PositionLong,
        [DefaultEnglishText("Position falling line")]
        PositionShort,
        [DefaultEnglishText("Breakeven position price")]
        PositionProfit,
        [DefaultEnglishText("Estimated breakeven position price")]
        PositionLoss,
        /// <summary>
        /// FifteenMinutes is declared after the position members, so its value lies far above
        /// OneYear's even though it names a shorter span.
        /// </summary>
        [DefaultEnglishText("15m")]
        FifteenMinutes,


        //Drawings
        [DefaultEnglishText("Draw trend line")]
        DrawTrendLine,
        [DefaultEnglishText("Draw level")]
        DrawLevel,
        [DefaultEnglishText("Draw ray")]
        DrawRay,


        /// <summary>
        /// The three drawing hints follow the three drawing actions in the same order: trend line,
        /// level, ray. A fourth tool inserted between them would shift the hints by one.
        /// </summary>
        [DefaultEnglishText("Draws a trend line between start mouse press and end mouse release points")]
        DrawTrendLineHint,
        [DefaultEnglishText("Draws a horizontal level at the mouse release price")]
        DrawLevelHint,
        [DefaultEnglishText("Draws a ray between start mouse press and end mouse release points")]
        DrawRayHint,


        [DefaultEnglishText("Remove all figures")]
        ClearChartPlottables,
        [DefaultEnglishText("Removes literally every single figure. Price levels, drawings, you name it!")]
        ClearChartPlottablesHint,

        [DefaultEnglishText("Global hotkeys")]
        GlobalHotkeys,



        [DefaultEnglishText("Remove visible order markers")]
        ClearOrderMarkers,
        /// <summary>
        /// Two \n escapes in a row leave an empty line, so this text shows a three-part message
        /// with a blank line before the last paragraph.
        /// </summary>
        [DefaultEnglishText("Removes visible order markers of established or triggered levels.\nPositions or favorite markers are not effected.\n\nThis is a temporary action and will not persist after your session ends or reapplied in case new levels or ninja limits are formed.")]
        ClearOrderMarkersHint,

        //Dynamic precision
        [DefaultEnglishText("Dynamic precision calculation")]
        DynamicPrecisionConfiguration,
        [DefaultEnglishText("Use dynamic precision")]
        UseDynamicPrecision,
        [DefaultEnglishText("Base dynamic precision")]
        BaseDynamicPrecision,
        [DefaultEnglishText("Dynamic precision change")]
        DynamicPrecisionChange,


        /// <summary>
        /// IncreaseDynamicPrecisionAction and its hint are adjacent. DecreaseDynamicPrecisionAction
        /// and its hint come much later, near the other decrease pairs.
        /// </summary>
        [DefaultEnglishText("Increase dynamic precision")]
        IncreaseDynamicPrecisionAction,
        [DefaultEnglishText("Increases the dynamic precision factor")]
        IncreaseDynamicPrecisionHint,


        [DefaultEnglishText("Indicator selection")]
        SelectIndicatorsText,

        /// <summary>
        /// IndicatorsConfigurationText shows Natr enabled, and IndicatorSelectedText shows
        /// Selected. Neither string matches its member name closely, so searching by name will not
        /// find these words.
        /// </summary>
        [DefaultEnglishText("Natr enabled")]
        IndicatorsConfigurationText,
        [DefaultEnglishText("Selected")]
        IndicatorSelectedText,

        [DefaultEnglishText("NATR length")]
        NatrLenght,
        [DefaultEnglishText("AvgVol length")]
        NatrAvgVolLenght,
        [DefaultEnglishText("AvgVol operation")]
        NatrAvgType,
        [DefaultEnglishText("Board position")]
        NatrBoardPosition,
        [DefaultEnglishText("Day volume threshold")]
        NatrThresholdDayVol,
        [DefaultEnglishText("Average volume threshold")]
        NatrThresholdAvgVol,
        [DefaultEnglishText("NATR threshold")]
        NatrThresholdNatr,
        [DefaultEnglishText("Correlation period")]
        NatrCorrPeriod,
        [DefaultEnglishText("Show titles")]
        NatrShowTitles,
        [DefaultEnglishText("Show day volume")]
        NatrShowDayVol,
        [DefaultEnglishText("Show average volume")]
        NatrShowAvgVol,
        [DefaultEnglishText("Show volatility")]
        NatrShowNatr,
        [DefaultEnglishText("Show correlation")]
        NatrShowCorr,


        //Status bar
        [DefaultEnglishText("Volumes as dollars")]
        StatusVolumesAsDollars,

        /// <summary>
        /// The volume profile members that follow share the opening words Horizontal volume profile
        /// and differ only at the end. A prefix match on the text alone would return all of them.
        /// </summary>
        [DefaultEnglishText("Volumes agregation mode")]
        VolumeAggregationModeText,
        [DefaultEnglishText("Horizontal volume profile line style")]
        VolumeProfileLineThicknessText,
        [DefaultEnglishText("Horizontal volume profile line")]
        VolumeProfileShowProfileLineText,
        [DefaultEnglishText("Horizontal volume profile lookback")]
        VolumeProfileLookbackText,
        [DefaultEnglishText("Horizontal volume profile width")]
        VolumeProfileMaxWidthRatioText,
        [DefaultEnglishText("Horizontal volume profile intervals")]
        VolumeProfileIntervalsText,

        /// <summary>
        /// This member carries two attributes, DefaultEnglishText and DefaultEnglishTooltip. It is
        /// the only key in the list that sets a tooltip through a separate attribute.
        /// </summary>
        [DefaultEnglishText("Sync crosshair"), DefaultEnglishTooltip("Toggle crosshair sync for all workspace tabs")]
        SyncCrosshairs,

        [DefaultEnglishText("Invert price stepping")]
        InvertPriceStepChange,

        /// <summary>
        /// IncreaseTimeframe and IncreaseTimeframeHint are adjacent, as are DecreaseTimeframe and
        /// its hint. Here each action is directly followed by its hint.
        /// </summary>
        [DefaultEnglishText("Next timeframe")]
        IncreaseTimeframe,
        [DefaultEnglishText("Switch chart candlestick to next timeframe")]
        IncreaseTimeframeHint,

        [DefaultEnglishText("Previous timeframe")]
        DecreaseTimeframe,
        [DefaultEnglishText("Switch chart candlestick to previous timeframe")]
        DecreaseTimeframeHint,


        [DefaultEnglishText("Logout")]
        Logout,

        [DefaultEnglishText("Order derease/not execurted due trading/execution issue")]
        OrderNotExecuted,

        /// <summary>
        /// The C# escape \\ yields one backslash, so the shown text is on\off with a single
        /// backslash.
        /// </summary>
        [DefaultEnglishText("Toggle screener levels visibility on\\off")]
        SetScreenerLevelsVisibility,
        [DefaultEnglishText("Hide/show screener levels visibility")]
        SetScreenerLevelsVisibilityHint,
        [DefaultEnglishText("Hide screener levels")]
        ShowHideScreenerLevelsVisibility,


        [DefaultEnglishText("Screener buy level")]
        ChartScreenerBuyLevel,
        [DefaultEnglishText("Screener sell level")]
        ChartScreenerSellLevel,

        [DefaultEnglishText("Ruler line")]
        ChartRulerText,

        [DefaultEnglishText("Candlestick outline")]
        ChartCandlestickBorder,
        [DefaultEnglishText("Show candlestick outline")]
        ShowChartCandlestickBorder,

        /// <summary>
        /// The \\ escape again yields one backslash, so the shown word is De-\activates.
        /// </summary>
        [DefaultEnglishText("De-\\activates the specified indicator for current session.")]
        HideLocalIndicatorHint,
        [DefaultEnglishText("Hide xxxx indicator")]
        HideLocalIndicator,

        [DefaultEnglishText("Only spot orders")]
        ScreenerOnlySpot,
        [DefaultEnglishText("Volume Median/Rolling")]
        ScreenerIsVolumeMedian,
        [DefaultEnglishText("Klines Base Volume")]
        ScreenerBaseVolumeCandleCount,
        [DefaultEnglishText("Base Volume Multiplier")]
        ScreenerBaseVolumeMultiplier,
        [DefaultEnglishText("Erosion time in seconds")]
        ScreenerDensityErosionTime,
        /// <summary>
        /// ScreenerScalpboardNATR reads Natr, with only the first letter capital, unlike the NATR
        /// member's all-capital text. The two strings differ by case.
        /// </summary>
        [DefaultEnglishText("Natr")]
        ScreenerScalpboardNATR,
        [DefaultEnglishText("Btc correlation")]
        ScreenerScalpboardCorrelation,

        [DefaultEnglishText("Chart sync")]
        ScreenerChartSyncText,
        [DefaultEnglishText("Show price level")]
        ShowScreenerDensityPriceLevel,
        [DefaultEnglishText("Show volume")]
        ShowScreenerDensityVolume,
        [DefaultEnglishText("Show delta")]
        ShowScreenerDensityDelta,
        [DefaultEnglishText("Show erosion time")]
        ShowScreenerDensityErosionTime,
        [DefaultEnglishText("Show erosion speed")]
        ShowScreenerDensityVolatility,


        [DefaultEnglishText("Alerts")]
        Alerts,
        [DefaultEnglishText("Alert Details")]
        ScreenerAlertsText,
        /// <summary>
        /// These settings are listed as notifications, then NATR, BTC correlation, relative volume,
        /// 24h change, volatility, volatility expand and impulse. The Triggered members after them
        /// keep the same order for the same measures.
        /// </summary>
        [DefaultEnglishText("Notifications enabled")]
        ScreenerAlertsIsNotificationsEnabled,
        [DefaultEnglishText("NATR threshold")]
        ScreenerAlertsNatrThreshold,
        [DefaultEnglishText("BTC correlation threshold")]
        ScreenerAlertsBtcCorrelationThreshold,
        [DefaultEnglishText("Relative volume threshold (fraction)")]
        ScreenerAlertsRelativeVolumeThreshold,
        [DefaultEnglishText("Minimum 24h change percent")]
        ScreenerAlertsMinChangePercent24h,
        [DefaultEnglishText("Volatility threshold")]
        ScreenerAlertsVolatilityThreshold,
        [DefaultEnglishText("Volatility expand threshold")]
        ScreenerAlertsVolatilityExpandThreshold,
        [DefaultEnglishText("Impulse percent threshold")]
        ScreenerAlertsImpulsePercentThreshold,
        [DefaultEnglishText("Placeholder1515")]
        ScreenerAlerts,
        [DefaultEnglishText("Placeholder151515")]
        Placeholder151515,

        /// <summary>
        /// The Triggered texts end in alert and follow the order of the threshold settings above.
        /// ScreenerAlertsVolumeExpandTriggered is added at the end with no threshold setting among
        /// them.
        /// </summary>
        [DefaultEnglishText("NATR alert")]
        ScreenerAlertsNatrTriggered,
        [DefaultEnglishText("BTC correlation alert")]
        ScreenerAlertsBtcCorrelationTriggered,
        [DefaultEnglishText("Relative volume alert")]
        ScreenerAlertsRelativeVolumeTriggered,
        [DefaultEnglishText("Min change 24h alert")]
        ScreenerAlertsMinChangePercent24hTriggered,
        [DefaultEnglishText("Volatility alert")]
        ScreenerAlertsVolatilityTriggered,
        [DefaultEnglishText("Volatility expand alert")]
        ScreenerAlertsVolatilityExpandTriggered,
        [DefaultEnglishText("Impulse alert")]
        ScreenerAlertsImpulsePercentTriggered,
        [DefaultEnglishText("Volume expand alert")]
        ScreenerAlertsVolumeExpandTriggered,

        //Positions and orders configuration
        [DefaultEnglishText("Positions")]
        ShowPositions,
        [DefaultEnglishText("Orders")]
        ShowOrders,

        /// <summary>
        /// ChartPositionLongZone and ChartPositionLongLine share one text, and the two Short
        /// members share another. The zone and the line can only be told apart by key.
        /// </summary>
        [DefaultEnglishText("Position long line")]
        ChartPositionLongZone,
        [DefaultEnglishText("Position falling line")]
        ChartPositionShortZone,
        [DefaultEnglishText("Position long line")]
        ChartPositionLongLine,
        [DefaultEnglishText("Position falling line")]
        ChartPositionShortLine,
        [DefaultEnglishText("Position long label")]
        ChartPositionLongLabel,
        [DefaultEnglishText("Position falling label")]
        ChartPositionShortLabel,
        [DefaultEnglishText("Position long change percent")]
        ChartPositionLongPercent,
        [DefaultEnglishText("Position falling change percent")]
        ChartPositionShortPercent,
        [DefaultEnglishText("Position long volume")]
        ChartPositionLongVolume,
        [DefaultEnglishText("Position falling volume")]
        ChartPositionShortVolume,
        [DefaultEnglishText("Filled buy order")]
        ChartFilledBuyOrder,
        [DefaultEnglishText("Filled sell order")]
        ChartFilledSellOrder,

        //Notification types
        [DefaultEnglishText("Screener 1H alert")]
        ScreenerAlertsMinChangePercent1h,
        [DefaultEnglishText("Screener 4H alert")]
        ScreenerAlertsMinChangePercent4h,

        /// <summary>
        /// The two Triggered members repeat the text of ScreenerAlertsMinChangePercent1h and
        /// ScreenerAlertsMinChangePercent4h exactly. That makes two pairs of keys with identical
        /// wording.
        /// </summary>
        [DefaultEnglishText("Screener 1H alert")]
        ScreenerAlertsMinChangePercent1hTriggered,
        [DefaultEnglishText("Screener 4H alert")]
        ScreenerAlertsMinChangePercent4hTriggered,

        /// <summary>
        /// These notification kinds are consecutive, starting with All. Their relative order is
        /// fixed only by declaration, so a new kind inserted among them shifts the rest.
        /// </summary>
        [DefaultEnglishText("All")]
        AllNotificationTypes,
        [DefaultEnglishText("Information")]
        InformationNotificationTypes,
        [DefaultEnglishText("Success")]
        SuccessNotificationTypes,
        [DefaultEnglishText("Warning")]
        WarningNotificationTypes,
        [DefaultEnglishText("Error")]
        ErrorNotificationTypes,
        [DefaultEnglishText("Notification")]
        NotificationNotificationTypes,
        [DefaultEnglishText("Screener")]
        ScreenerNotificationTypes,
        [DefaultEnglishText("Signal")]
        SignalNotificationTypes,
        [DefaultEnglishText("Clear notifications")]
        ClearNotifications,
        [DefaultEnglishText("Clear notifications history")]
        ClearNotificationsToolTip,

        [DefaultEnglishText("Screener active density alert")]
        ScreenerAlertsDensityNearby,
        [DefaultEnglishText("Filtered ticks volume")]
        FilteredTickVolume,
        //Hotkeys
        [DefaultEnglishText("Increase base value")]
        IncreaseBaseValueAction,
        /// <summary>
        /// IncreaseBaseValueHint is preceded by its action IncreaseBaseValueAction. The decrease
        /// counterparts are declared near the end of the list.
        /// </summary>
        [DefaultEnglishText("Increases the base value for current dynamic calculation type")]
        IncreaseBaseValueHint,

        [DefaultEnglishText("Base value multiplier change step")]
        BaseValueMultiplierChangeStep,
        [DefaultEnglishText("Use base value change step rounding")]
        UseBaseValueChangeStepRounding,
        [DefaultEnglishText("Base value change step")]
        BaseValueChangeStep,
        /// <summary>
        /// This member and the one after it both read Connections. Only the key separates the two
        /// uses.
        /// </summary>
        [DefaultEnglishText("Connections")]
        CerberusConnections,
        [DefaultEnglishText("Connections")]
        CerberusConnectionsText,
        [DefaultEnglishText("Enter a code that bot shared with you")]
        EnterCerberusCodeText,
        [DefaultEnglishText("Connect")]
        CerberusConnect,
        [DefaultEnglishText("Code")]
        EnterCerberusCodeTextFieldTitle,
        [DefaultEnglishText("Established at")]
        CerberusCreatedAt,
        [DefaultEnglishText("Telegram UserId")]
        CerberusTelegramUserID,
        [DefaultEnglishText("Status")]
        CerberusStatusHeader,
        [DefaultEnglishText("Refresh")]
        CerberusRefresh,
        [DefaultEnglishText("Open chat")]
        OpenCerberusChat,
        [DefaultEnglishText("After connection tap Start to check availability.")]
        CerberusDescription,
        [DefaultEnglishText("Distance")]
        CerberusDistanceSignal,
        [DefaultEnglishText("Density")]
        CerberusDensityVolumeChangeSignal,
        /// <summary>
        /// The two hints follow their two signal labels in the same order, distance first and
        /// density second.
        /// </summary>
        [DefaultEnglishText("Notifies at the configured density distance interval")]
        CerberusDistanceSignalHint,
        [DefaultEnglishText("Notifies every time initial density volume has changed by the step size (percent)")]
        CerberusDensityVolumeChangeSignalHint,
        //Auto trend lines
        [DefaultEnglishText("Levels indicator")]
        AutoLevelsIndicator,
        [DefaultEnglishText("Trends indicator")]
        AutoTrendsIndicator,
        [DefaultEnglishText("Touches")]
        AutoLevelsTouches,
        [DefaultEnglishText("Volume threshold")]
        AutoLevelsVolumeThresholdCoef,
        [DefaultEnglishText("Minimum touches")]
        AutoLevelsMinTouches,
        [DefaultEnglishText("Max distance")]
        AutoLevelsMaxLevelDistCoef,

        [DefaultEnglishText("Background token watermark")]
        ShowBackgroundSymbol,
        /// <summary>
        /// The cascade action, its hint and its notification text are three adjacent keys with
        /// consecutive values.
        /// </summary>
        [DefaultEnglishText("Cascade orders")]
        CascadeOrdersAction,
        [DefaultEnglishText("Trigger cascade of orders (use the levels below, that will be located near the border of the order book)")]
        CascadeOrdersHint,
        [DefaultEnglishText("Cascade orders action notification")]
        CascadeOrdersActionNotification,
        [DefaultEnglishText("Trade quantity type")]
        TradingQuantityType,

        [DefaultEnglishText("Custom trading quantity")]
        CustomTradingQuantity,

        [DefaultEnglishText("Notification sound")]
        NotificationSound,
        [DefaultEnglishText("New position stop-loss (range)")]
        AutoSlRangePercent,
        [DefaultEnglishText("Target distance (range)")]
        AutoTpRangePercent,
        [DefaultEnglishText("Clear closed positions history")]
        ClearPositionsHistory,
        [DefaultEnglishText("Clears the closed positions history list")]
        ClearPositionsHistoryHint,

        [DefaultEnglishText("Dont show order markers")]
        HideOrderMarkers,
        [DefaultEnglishText("Dont show positions history")]
        HidePositionsHistory,
        [DefaultEnglishText("Hide entry/exit markers for orders")]
        HideOrderMarkersHint,
        [DefaultEnglishText("Prevent local closed positions from appearing on chart")]
        HidePositionsHistoryHint,



        /// <summary>
        /// Distance reads the same as the earlier distance signal label. Both are separate keys
        /// holding identical text.
        /// </summary>
        [DefaultEnglishText("Distance")]
        Distance,


        [DefaultEnglishText("Enter to apply")]
        EnterToApply,
        [DefaultEnglishText("Esc to cancel")]
        EscToCancel,
        [DefaultEnglishText("Edit")]
        Edit,

        [DefaultEnglishText("Position side")]
        PositionIndicatorSide,

        [DefaultEnglishText("Separator")]
        ScreenerSeparator,
        [DefaultEnglishText("Bid density")]
        ScreenerBidDensity,
        [DefaultEnglishText("Ask density")]
        ScreenerAskDensity,
        [DefaultEnglishText("Highlighted density")]
        ScreenerHighlightedDensity,
        [DefaultEnglishText("Appearance")]
        ScreenerAppearance,
        [DefaultEnglishText("Cascade of orders")]
        CascadeOfOrders,
        [DefaultEnglishText("Font family")]
        FontFamily,
        /// <summary>
        /// Right and Left show Right side and Left side. The shown text adds the word side, which
        /// the member names do not have.
        /// </summary>
        [DefaultEnglishText("Right side")]
        Right,
        [DefaultEnglishText("Left side")]
        Left,

        //Heatmap
        [DefaultEnglishText("Heat map")]
        HeatmapIndicator,
        /// <summary>
        /// ChartHeatmapLongLine and ChartHeatmapShortLine both read Level, the same text as
        /// OrderBookLevel. All three are distinct keys.
        /// </summary>
        [DefaultEnglishText("Level")]
        ChartHeatmapLongLine,
        [DefaultEnglishText("Level")]
        ChartHeatmapShortLine,
        [DefaultEnglishText("Increase heatmap 24h value modifier")]
        IncreaseHeatmapBaseValueMultiplierAction,
        [DefaultEnglishText("Increases the heatmap's 24h value modifier by 1x")]
        IncreaseHeatmapBaseValueMultiplierHint,
        [DefaultEnglishText("Visible ticks font size")]
        TicksFontSize,

        //Session status bar
        [DefaultEnglishText("Disabled")]
        SessionStatusModeDisabled,
        /// <summary>
        /// The three mode options are declared before SessionStatusMode, the label that names the
        /// setting. Their value order puts the label last.
        /// </summary>
        [DefaultEnglishText("Numbers only")]
        SessionStatusModeNumbersOnly,
        [DefaultEnglishText("Full")]
        SessionStatusModeFull,
        [DefaultEnglishText("Session status indicator")]
        SessionStatusMode,

        //Auto levels line labels
        [DefaultEnglishText("Show touches")]
        AutoLevelsShowTouchesText,
        [DefaultEnglishText("Show price")]
        AutoLevelsShowPriceText,
        [DefaultEnglishText("Show volume")]
        AutoLevelsShowVolumeText,

        [DefaultEnglishText("Show status")]
        ShowStatusText,
        [DefaultEnglishText("Lines thickness")]
        DrawnLinesThicknessText,

        /// <summary>
        /// DrawTrendRayHint is declared before DrawTrendRay, the reverse of the DrawTrendLine order
        /// above. Pairing by position would therefore mismatch these two.
        /// </summary>
        [DefaultEnglishText("Draws a ray or trend line depending on the config")]
        DrawTrendRayHint,
        [DefaultEnglishText("Draw ray or trend")]
        DrawTrendRay,

        [DefaultEnglishText("Screener text position")]
        ScreenerTextPositionText,
        [DefaultEnglishText("Precision shorten by")]
        PrecisionShortenByText,

        //Signal trend line
        [DefaultEnglishText("Signal trend line")]
        ChartSignalLine,
        [DefaultEnglishText("Draw signal trend level")]
        DrawSignalLevel,
        [DefaultEnglishText("Draws a level with signal level line and trend line at the same time")]
        DrawSignalLevelHint,

        [DefaultEnglishText("Ruler style")]
        RulerStyle,
        [DefaultEnglishText("Absolute price")]
        RulerAbovePrice,
        [DefaultEnglishText("Ticks/Volumes")]
        RulerAboveTicks,
        [DefaultEnglishText("Move ruler to opposite side")]
        TrailingRulerAction,
        [DefaultEnglishText("Moves the ruler to the opposite side")]
        TrailingRulerActionHint,

        //Screener Watchlist tooltips
        [DefaultEnglishText("Enable or disable receiving alerts")]
        ScreenerAlertsIsNotificationsEnabledHint,
        [DefaultEnglishText("Enables notifications when the price approaches the density at the desired distance")]
        ScreenerAlertsDensityNearbyHint,
        [DefaultEnglishText("Cause notification when NATR exceeds this value")]
        ScreenerAlertsNatrThresholdHint,
        [DefaultEnglishText("Cause notification when BTC correlation exceeds this value")]
        ScreenerAlertsBtcCorrelationThresholdHint,
        [DefaultEnglishText("Cause notification when current volume exceeds the average volume times this coefficient")]
        ScreenerAlertsRelativeVolumeThresholdHint,
        [DefaultEnglishText("Filter pairs by minimum absolute percentage change of the 1-hour candle")]
        ScreenerAlertsMinChangePercent1hHint,
        [DefaultEnglishText("Filter pairs by minimum absolute percentage change of the 4-hour candle")]
        ScreenerAlertsMinChangePercent4hHint,
        [DefaultEnglishText("Minimum twenty-four-hour change threshold for screener alerts")]
        ScreenerAlertsMinChangePercent24hHint,
        /// <summary>
        /// ScreenerAlertsVolatilityThresholdHint has the same text as its label, Volatility
        /// threshold. The hint therefore shows the same wording as the field it describes.
        /// </summary>
        [DefaultEnglishText("Volatility threshold")]
        ScreenerAlertsVolatilityThresholdHint,
        [DefaultEnglishText("Cause notification when volatility before crosses this above the value")]
        ScreenerAlertsVolatilityExpandThresholdHint,
        [DefaultEnglishText("Cause notification when price rises above this amount within the specified timeframe")]
        ScreenerAlertsImpulsePercentThresholdHint,

        /// <summary>
        /// From here through FiveteenSeconds, members carry no DefaultEnglishText. They still take
        /// consecutive values like every other member, so their position still shifts the numbers
        /// of everything declared after them.
        /// </summary>
        ShowStatusOhlcText,
        ShowStatusChangeText,
        ShowStatusVolText,
        ShowStatusAvgVolText,
        ShowStatusMarkPriceText,
        ShowStatusIndexPriceText,
        ChartStatusBar,
        NotificationsButtonTooltip,
        WatchlistButtonTooltip,
        ScreenerButtonTooltip,
        OrderbookButtonTooltip,
        ChartButtonTooltip,
        UseTickSumDelta,
        TradeByMouseResponseType,
        /// <summary>
        /// OnMouseRelease is declared before OnMousePress, so its value is one lower. No text is
        /// attached to either here.
        /// </summary>
        OnMouseRelease,
        OnMousePress,
        ChartLineLabelText,
        ChartSignalLineLabelText,
        /// <summary>
        /// The five position names TopRight, BottomRight, CenterBottom, LeftBottom and LeftTop are
        /// consecutive and carry no attribute. Their numbering follows only this declaration order.
        /// </summary>
        TopRight,
        BottomRight,
        CenterBottom,
        LeftBottom,
        LeftTop,
        SumAggregationMode,
        ProportionalAggregationMode,
        BuyMarketOrderAction,
        BuyMarketOrderHint,
        SellMarketOrderAction,
        SellMarketOrderHint,
        /// <summary>
        /// These status names, from NotTrading to RestrictedApi, carry no attribute. The
        /// CommonSymbolStatus members near the end are separate keys that do have wording, and some
        /// of them, such as Trading and PreOpen, overlap in meaning by name only.
        /// </summary>
        NotTrading,
        Trading,
        PreTrading,
        PendingTrading,
        AuctionMatch,
        PreDelivering,
        Delivering,
        PreSettle,
        Settling,
        PreLaunch,
        PreOpen,
        Buyable,
        Sellable,
        Gray,
        Limited,
        RestrictedApi,
        TimeZoneConfigurationName,
        ChooseTimeZone,
        LocalTimeZone,
        Connect,
        Cancel,
        CloseWindow,
        CloseApplication,
        CloseConfirmation,
        CloseConfirmationEnsure,
        OpacityWithFillClusterRenderType,
        ShowPositionsShortenedLabel,
        ChartOrderMarkersSection,
        ShowOrdersShortenedLabel,
        /// <summary>
        /// ThreeSeconds, FiveSeconds and FiveteenSeconds end the run without attributes. They are
        /// separated from ThirtySeconds and OneSecond, so the seconds keys do not form a contiguous
        /// range.
        /// </summary>
        ThreeSeconds,
        FiveSeconds,
        FiveteenSeconds,

        /// <summary>
        /// Attributes resume here after the run of members without them. ChartRisingLineText and
        /// ChartFallingLineText each carry one string.
        /// </summary>
        [DefaultEnglishText("Bullish price action candle")]
        ChartRisingLineText,
        [DefaultEnglishText("Bearish price action candle")]
        ChartFallingLineText,

        [DefaultEnglishText("Max operation type")]
        MaxOperationType,

        [DefaultEnglishText("Use depth data for calculation")]
        UseDepthForCalculation,

        [DefaultEnglishText("Enable automatic calculation")]
        EnableAutomaticCalculation,

    //Configuration
        [DefaultEnglishText("Scale volume lines with increasing order book step")]
        ScaleVolumesWithStep,
        [DefaultEnglishText("Fill volume lines with largest volume")]
        FillClusterByLargestVolume,

        //Watchlist Filtering system
        [DefaultEnglishText("Filtering mode")]
        WatchlistFilteringMode,
        /// <summary>
        /// NATR threshold is the text of this member, of ScreenerAlertsNatrThreshold and of
        /// NatrThresholdNatr. Volatility threshold and Volatility expand threshold are likewise
        /// repeated between the watchlist and screener alert members.
        /// </summary>
        [DefaultEnglishText("NATR threshold")]
        WatchlistNatrThreshold,
        [DefaultEnglishText("BTC corr. threshold")]
        WatchlistBtcCorrThreshold,
        [DefaultEnglishText("Relative volume threshold")]
        WatchlistRelativeVolumeThreshold,
        [DefaultEnglishText("Min 1h change threshold")]
        WatchlistMinChangePercent1h,
        [DefaultEnglishText("Min 4h change threshold")]
        WatchlistMinChangePercent4h,
        [DefaultEnglishText("Min 24h change threshold")]
        WatchlistMinChangePercent24h,
        [DefaultEnglishText("Volatility threshold")]
        WatchlistVolatilityThreshold,
        [DefaultEnglishText("Volatility expand threshold")]
        WatchlistVolatilityExpandThreshold,
        [DefaultEnglishText("Impulse percent threshold")]
        WatchlistImpulsePercentThreshold,
        [DefaultEnglishText("Filters")]
        WatchlistFilters,

        //General
        [DefaultEnglishText("Remove")]
        Remove,


        [DefaultEnglishText("Cancel orders after position close")]
        CancelOrdersAfterPositionClose,

        [DefaultEnglishText("Allow reversing positions")]
        AllowReversingPositionsText,
        [DefaultEnglishText("Reduce only new orders")]
        OrderReduceOnly,


        /// <summary>
        /// The break-even stop action and its hint are adjacent. The hint text is a single sentence
        /// with no line breaks.
        /// </summary>
        [DefaultEnglishText("Create break even stop order")]
        PlaceBreakEvenStopOrder,
        [DefaultEnglishText("Creates a stop market order with breakeven price to close the current position")]
        PlaceBreakEvenStopOrderHint,



        [DefaultEnglishText("Any pressed key will trigger a stop order instead of click")]
        StopOrderWithAnyKey,




        [DefaultEnglishText("Triggered signal level")]
        ChartTriggeredSignalLine,
        [DefaultEnglishText("Triggered signal level label")]
        ChartTriggeredSignalLabel,


        //Signal levels
        [DefaultEnglishText("Order book signal level")]
        OrderBookSignalLevel,
        [DefaultEnglishText("Order book triggered signal level")]
        OrderBookSignalTriggeredLevel,

        //Density levels
        [DefaultEnglishText("Order book density level")]
        OrderBookDensityLevel,
        [DefaultEnglishText("Order book triggered density level")]
        OrderBookDensityTriggeredLevel,

        [DefaultEnglishText("Eternal levels")]
        EternalLevels,

        [DefaultEnglishText("Sync with order book")]
        AutoLevelsSyncWithOrderbook,
        [DefaultEnglishText("Auto level line")]
        AutoLevelLine,

        [DefaultEnglishText("Breakeven position entry price")]
        BreakevenPositionEntryPrice,

        [DefaultEnglishText("Hide local volumes")]
        HideLocalVolumes,
        [DefaultEnglishText("Hide locally opened positions from showing on the chart indicators.")]
        HideLocalVolumesHint,

        [DefaultEnglishText("Remove local limit order type instruments without affecting the stops")]
        RemoveAllLimitsLocalWithoutStopsAction,
        [DefaultEnglishText("Removes only local limit order type instruments without affecting the stop order type instruments")]
        RemoveAllLimitsLocalWithoutStopsActionHint,

        //Screener
        [DefaultEnglishText("W1H", "Rate of price change within the last 1 hour")]
        WatchlistPriceChange1HShort,
        [DefaultEnglishText("W4H", "Rate of price change within the last 4 hours")]
        WatchlistPriceChange4HShort,
        [DefaultEnglishText("W24H", "Rate of price change within the last 24 hours")]
        WatchlistPriceChange24HShort,
        [DefaultEnglishText("WNATR", "Natural average true range")]
        WatchlistNATRShort,
        [DefaultEnglishText("WBtc", "Btc correlation")]
        WatchlistBtcCorrShort,
        [DefaultEnglishText("WRV", "Relative volume (24h vs average 24h volume)")]
        WatchlistRelativeVolumeShort,
        [DefaultEnglishText("WVL", "Volatility")]
        WatchlistVolatilityShort,
        [DefaultEnglishText("WVLE", "Volatility expand")]
        WatchlistVolatilityExpandShort,
        [DefaultEnglishText("WIMP", "Impulse percent")]
        WatchlistImpulsePercentShort,


        [DefaultEnglishText("Appearance")]
        WatchlistAppearance,

        /// <summary>
        /// The spreadsheet colour members reuse common words: Background, Grid, Separator and Text
        /// each repeat wording found elsewhere in the list. Only the key tells which surface is
        /// meant.
        /// </summary>
        [DefaultEnglishText("Background")]
        SpreadsheetBackground,
        [DefaultEnglishText("Grid")]
        SpreadsheetGrid,
        [DefaultEnglishText("Separator")]
        SpreadsheetSeparator,
        [DefaultEnglishText("Text")]
        SpreadsheetText,
        [DefaultEnglishText("Value increased color")]
        SpreadsheetValueIncreasedText,
        [DefaultEnglishText("Value decreased color")]
        SpreadsheetValueDecreasedText,
        [DefaultEnglishText("Highlighted background")]
        SpreadsheetHighlighted,
        [DefaultEnglishText("Filtered background")]
        SpreadsheetFiltered,

        [DefaultEnglishText("Center orderbook level")]
        CenterOrderBookAction,
        [DefaultEnglishText("Center orderbook on a price level.")]
        CenterOrderBookHint,

        [DefaultEnglishText("Columns")]
        Columns,

        /// <summary>
        /// The three filtering modes, Disabled, Combined and Active, are consecutive. Disabled is
        /// also the text of SessionStatusModeDisabled.
        /// </summary>
        [DefaultEnglishText("Disabled")]
        WatchlistFilteringModeDisabled,
        [DefaultEnglishText("Combined")]
        WatchlistFilteringModeCombined,
        [DefaultEnglishText("Active")]
        WatchlistFilteringModeActive,

        [DefaultEnglishText("Add exchange types")]
        AddExchangeTypes,

        [DefaultEnglishText("Screener price fraction threshold")]
        WatchlistPriceThreshold,
        [DefaultEnglishText("Screener 24h volume threshold")]
        WatchlistVolume24Threshold,
        [DefaultEnglishText("Max tick history preload")]
        MaxTickHistoryPreload,

        [DefaultEnglishText("Set currency pair to link")]
        WatchlistSetCurrencyPairToLink,
        [DefaultEnglishText("Set currency pair to link in order book & chart")]
        WatchlistSetCurrencyPairToLinkHint,
        /// <summary>
        /// ChartCrosshairText reads Crosshair label, the same as ChartCrosshair near the top. These
        /// are two keys with one text.
        /// </summary>
        [DefaultEnglishText("Crosshair label")]
        ChartCrosshairText,
        [DefaultEnglishText("Horizontal volume profile")]
        ChartHorizontalVolumesText,
        [DefaultEnglishText("Crosshair line")]
        ChartCrosshairLine,
        [DefaultEnglishText("Scalpboard highlight")]
        ChartScalpBoardHighlight,
        [DefaultEnglishText("Show candle open/close line in clusters")]
        ShowClusterCandleBodyLine,
        [DefaultEnglishText("Highlight latest column tick")]
        HighlightLatestColumnTick,

        [DefaultEnglishText("Total volume background")]
        OrderBookClusterInfoTotalBackground,
        [DefaultEnglishText("Bid volume background")]
        OrderBookClusterInfoBidBackground,
        [DefaultEnglishText("Ask volume background")]
        OrderBookClusterInfoAskBackground,
        [DefaultEnglishText("Date background")]
        OrderBookClusterInfoDateBackground,

        [DefaultEnglishText("Total volume text")]
        OrderBookClusterInfoTotalText,
        [DefaultEnglishText("Bid volume text")]
        OrderBookClusterInfoBidText,
        [DefaultEnglishText("Ask volume text")]
        OrderBookClusterInfoAskText,
        [DefaultEnglishText("Date text")]
        OrderBookClusterInfoDateText,

        /// <summary>
        /// ClusterConfiguration reads Cluster, the same as the Cluster member. The two values are
        /// far apart.
        /// </summary>
        [DefaultEnglishText("Cluster")]
        ClusterConfiguration,
        [DefaultEnglishText("Show total volume")]
        ShowClusterInfoTotal,
        [DefaultEnglishText("Show cluster delta")]
        ShowClusterInfoDelta,
        [DefaultEnglishText("Show orders timespan")]
        ShowClusterInfoTimespan,

        [DefaultEnglishText("Trading generic configuration")]
        TradingGenericConfiguration,
        [DefaultEnglishText("Order book hotkeys configuration")]
        TradingConfigurationGroupName,

        /// <summary>
        /// ThirtySeconds is declared here, apart from the other seconds members. It takes its
        /// number from this position.
        /// </summary>
        [DefaultEnglishText("30s")]
        ThirtySeconds,

        [DefaultEnglishText("Highlight the latest tick with caraccas")]
        HighlightLatestTick,
        [DefaultEnglishText("Highlight the largest volume within the cluster")]
        HighlightLargestVolume,
        [DefaultEnglishText("Cluster highlight border style")]
        ClusterHighlightBorderStyle,


        /// <summary>
        /// ExternalIntegrations and ExternalIntegrationsServerSection carry the same text. Renaming
        /// the wording of one leaves the other unchanged.
        /// </summary>
        [DefaultEnglishText("Integrations & External APIs")]
        ExternalIntegrations,
        [DefaultEnglishText("Enable external API")]
        EnableExternalIntegrations,

        [DefaultEnglishText("Note: Changes to this setting apply after restart of the app")]
        ExternalIntegrationsText,
        [DefaultEnglishText("Set of aggregated exchanges")]
        SetOfAggregatedExchanges,

        [DefaultEnglishText("Copy")]
        Copy,

        [DefaultEnglishText("Workspace peculiarity configuration")]
        WorkspaceConfigurationName,
        [DefaultEnglishText("Allow aggregated exchanges")]
        AllowedAggregatedExchangesSet,
        [DefaultEnglishText("Line-break delimited aggregated exchanges list")]
        SetOfAggregatedExchangesHint,

        [DefaultEnglishText("Profit and loss style")]
        OrderBookPnlStyle,
        [DefaultEnglishText("Line")]
        OrderBookPnlStyleLine,
        [DefaultEnglishText("Panel")]
        OrderBookPnlStylePanel,

        [DefaultEnglishText("Trading quantities")]
        OrderBookTradeQuantitiesPosition,
        [DefaultEnglishText("Profit and loss")]
        OrderBookPnlPosition,

        /// <summary>
        /// Top and Bottom have the same text as ChartPositionTop and ChartPositionBottom later.
        /// Each pair is two keys with identical strings.
        /// </summary>
        [DefaultEnglishText("Top")]
        Top,
        [DefaultEnglishText("Bottom")]
        Bottom,
        [DefaultEnglishText("Profit")]
        PnlProfit,
        [DefaultEnglishText("Loss")]
        PnlLoss,
        [DefaultEnglishText("Text")]
        PnlText,

        [DefaultEnglishText("Background")]
        TradePanelBackground,
        [DefaultEnglishText("Border")]
        TradePanelBorder,
        [DefaultEnglishText("Text")]
        TradePanelText,
        [DefaultEnglishText("Highlight")]
        TradePanelHighlight,

        [DefaultEnglishText("Trades 5m")]
        WatchlistTrades5mThreshold,
        [DefaultEnglishText("Trades 1h")]
        WatchlistTrades1hThreshold,
        [DefaultEnglishText("Trades 4h")]
        WatchlistTrades4hThreshold,
        [DefaultEnglishText("Trades 24h")]
        WatchlistTrades24hThreshold,
        [DefaultEnglishText("Value expand (5m vs hour)")]
        WatchlistVolumeExpandThreshold,

        /// <summary>
        /// Each short code here comes with a second string naming the trade count window. The short
        /// form is T followed by the span, and the longer phrase spells it out.
        /// </summary>
        [DefaultEnglishText("T5m", "Trades count per 5 minutes")]
        WatchlistTrades5mThresholdShort,
        [DefaultEnglishText("T1h", "Trades count per 1 hour")]
        WatchlistTrades1hThresholdShort,
        [DefaultEnglishText("T4h", "Trades count per 4 hours")]
        WatchlistTrades4hThresholdShort,
        [DefaultEnglishText("T24h", "Trades count per 24 hours")]
        WatchlistTrades24hThresholdShort,
        [DefaultEnglishText("Vexp", "Value filling expand / compression (5m vs hour)")]
        WatchlistVolumeExpandThresholdShort,


        [DefaultEnglishText("Unlock")]
        Unlock,
        [DefaultEnglishText("Available in PRO")]
        AvailableInPRO,

        [DefaultEnglishText("Bold ruler font")]
        BoldRulerFont,

        [DefaultEnglishText("Include in aggregated set?")]
        IncludeInAggregatedSetText,
        [DefaultEnglishText("Aggregated set instruments choice")]
        AggregatedSetInstrumentsChoiceText,

        [DefaultEnglishText("Expand order books (by layout)")]
        ExpandOrderBooksByLayoutAction,
        [DefaultEnglishText("Enlarge or decrease order books outside the layout based on the first instrument order book limit.")]
        ExpandOrderBooksByLayoutHint,

        //Trailing stop loss
        [DefaultEnglishText("Callback Rate (%)")]
        TrailingStopCallbackRatePercent,
        [DefaultEnglishText("Callback Rate change step")]
        TrailingStopCallbackRateChangeStep,

        /// <summary>
        /// PlaceTrailingStopOrder and PlaceTrailingStopOrderActionNotification share one text.
        /// PlaceTrailingStopOrderAtCurrentPrice and its notification share another.
        /// </summary>
        [DefaultEnglishText("Trailing stop order")]
        PlaceTrailingStopOrder,
        [DefaultEnglishText("Places a trailing stop order at the given price level using trailing callback rate.")]
        PlaceTrailingStopOrderHint,

        [DefaultEnglishText("Trailing stop at current price")]
        PlaceTrailingStopOrderAtCurrentPrice,
        [DefaultEnglishText("Places a trailing stop order at the current price")]
        PlaceTrailingStopOrderAtCurrentPriceHint,

        [DefaultEnglishText("Trailing stop order")]
        PlaceTrailingStopOrderActionNotification,
        [DefaultEnglishText("Trailing stop at current price")]
        PlaceTrailingStopOrderAtCurrentPriceActionNotification,

        [DefaultEnglishText("Increase trailing stop callback rate")]
        IncreaseTrailingStopCallbackRateAction,
        [DefaultEnglishText("Increase trailing stop callback rate by 1 step.")]
        IncreaseTrailingStopCallbackRateHint,

        [DefaultEnglishText("Trailing activation price (%)")]
        TrailingStopActivationAtPrice,

        [DefaultEnglishText("Limit order price fraction range")]
        LimitOrderRange,
        [DefaultEnglishText("Limit order configuration")]
        LimitOrderConfiguration,

        [DefaultEnglishText("Create horizontal ray")]
        SetHorizontalRayAction,
        [DefaultEnglishText("Creates a horizontal ray (ray with a dash, between the near order price and border)")]
        SetHorizontalRayHint,
        [DefaultEnglishText("Horizontal ray action notification")]
        SetHorizontalRayActionNotification,

        [DefaultEnglishText("Close orders via close position button")]
        CloseOrdersViaClosePositionButton,

        /// <summary>
        /// HotkeysConfigurationGroupName reads Hotkeys, the same as HotkeysConfigurationName near
        /// the top.
        /// </summary>
        [DefaultEnglishText("Hotkeys")]
        HotkeysConfigurationGroupName,
        [DefaultEnglishText("General")]
        HotkeysCategoryGeneral,
        [DefaultEnglishText("Order book")]
        HotkeysCategoryOrderBook,
        [DefaultEnglishText("Charts")]
        HotkeysCategoryCharts,

        /// <summary>
        /// The section headers that follow are consecutive. Their order of declaration is their
        /// order of value, from order book control to trading.
        /// </summary>
        [DefaultEnglishText("Order book control")]
        HotkeysSectionOrderBookControl,
        [DefaultEnglishText("Order book settings")]
        HotkeysSectionOrderBookSettings,
        [DefaultEnglishText("Trading ticks")]
        HotkeysSectionTradingTicks,
        [DefaultEnglishText("Limit orders")]
        HotkeysSectionLimitOrders,
        [DefaultEnglishText("Market orders")]
        HotkeysSectionMarketOrders,
        [DefaultEnglishText("Stop orders")]
        HotkeysSectionStopOrders,
        [DefaultEnglishText("Levels")]
        HotkeysSectionLevels,
        [DefaultEnglishText("Chart control")]
        HotkeysSectionChartControl,
        [DefaultEnglishText("Drawings")]
        HotkeysSectionDrawings,
        [DefaultEnglishText("Indicators")]
        HotkeysSectionIndicators,
        [DefaultEnglishText("Screener & Sync")]
        HotkeysSectionScreenerSync,
        [DefaultEnglishText("Orders & Positions")]
        HotkeysSectionOrdersAndPositions,
        [DefaultEnglishText("Trading")]
        HotkeysSectionTrading,
        [DefaultEnglishText("Appearance")]
        AppearanceConfigurationGroupName,
        [DefaultEnglishText("General")]
        AppearanceApplicationTabName,
        [DefaultEnglishText("Order book depth")]
        AppearanceSectionOrderBookDepth,
        [DefaultEnglishText("Ticks")]
        AppearanceSectionTicks,
        [DefaultEnglishText("Order book clusters")]
        AppearanceSectionClusters,
        [DefaultEnglishText("Ruler")]
        AppearanceSectionRuler,
        [DefaultEnglishText("Densities")]
        AppearanceSectionDensities,
        [DefaultEnglishText("Pairs & prices")]
        AppearanceSectionPairsAndValues,
        [DefaultEnglishText("General")]
        AppearanceSectionGeneral,
        [DefaultEnglishText("Profit and loss ticks")]
        AppearanceSectionProfitAndLoss,
        [DefaultEnglishText("Volume panel")]
        AppearanceSectionVolumePanel,
        [DefaultEnglishText("Candlesticks")]
        AppearanceSectionCandles,
        [DefaultEnglishText("Heatmap")]
        AppearanceSectionHeatmap,
        [DefaultEnglishText("Chart screener")]
        AppearanceSectionChartScreener,
        [DefaultEnglishText("Volumes")]
        AppearanceSectionVolumes,
        /// <summary>
        /// This member and the next twelve all carry the text Order book appearance. Thirteen keys
        /// therefore map to one string, and none of them can be recovered from that text.
        /// </summary>
        [DefaultEnglishText("Order book appearance")]
        OrderBookPriceText,
        [DefaultEnglishText("Order book appearance")]
        OrderBookVolumeText,
        [DefaultEnglishText("Order book appearance")]
        OrderBookLargeVolumeText,
        [DefaultEnglishText("Order book appearance")]
        OrderBookExtraLargeVolumeText,
        [DefaultEnglishText("Order book appearance")]
        OrderBookBoldRoundNumbersText,
        [DefaultEnglishText("Order book appearance")]
        OrderBookRulerText,
        [DefaultEnglishText("Order book appearance")]
        OrderBookLevelText,
        [DefaultEnglishText("Order book appearance")]
        OrderBookTickBidText,
        [DefaultEnglishText("Order book appearance")]
        OrderBookTickAskText,
        [DefaultEnglishText("Order book appearance")]
        OrderBookClusterBidRowText,
        [DefaultEnglishText("Order book appearance")]
        OrderBookClusterAskRowText,
        [DefaultEnglishText("Order book appearance")]
        OrderBookCombinedOrdersBuyText,
        [DefaultEnglishText("Order book appearance")]
        OrderBookCombinedOrdersSellText,
        /// <summary>
        /// PnlPanelStyleText, PnlPanelBackground and PnlPanelBorder all read Profit and Loss.
        /// </summary>
        [DefaultEnglishText("Profit and Loss")]
        PnlPanelStyleText,
        [DefaultEnglishText("Profit and Loss")]
        PnlPanelBackground,
        [DefaultEnglishText("Profit and Loss")]
        PnlPanelBorder,
        /// <summary>
        /// The five chart figure colour keys here all read Figures.
        /// </summary>
        [DefaultEnglishText("Figures")]
        ChartTrendLine,
        [DefaultEnglishText("Figures")]
        ChartHorizontalRay,
        [DefaultEnglishText("Figures")]
        ChartLevel,
        [DefaultEnglishText("Figures")]
        ChartRectangle,
        [DefaultEnglishText("Figures")]
        ChartRectangleBackground,
        /// <summary>
        /// The four status bar colour keys read Status bar, which is also the text of
        /// AppearanceSectionStatusBar declared just after the heatmap group.
        /// </summary>
        [DefaultEnglishText("Status bar")]
        ChartStatusLabelText,
        [DefaultEnglishText("Status bar")]
        ChartStatusValueText,
        [DefaultEnglishText("Status bar")]
        ChartAxisXText,
        [DefaultEnglishText("Status bar")]
        ChartAxisYText,
        /// <summary>
        /// The six candle colour keys all read Candlesticks, the same as AppearanceSectionCandles.
        /// </summary>
        [DefaultEnglishText("Candlesticks")]
        ChartCandleFallingBody,
        [DefaultEnglishText("Candlesticks")]
        ChartCandleFallingBorder,
        [DefaultEnglishText("Candlesticks")]
        ChartCandleFallingWick,
        [DefaultEnglishText("Candlesticks")]
        ChartCandleRisingBody,
        [DefaultEnglishText("Candlesticks")]
        ChartCandleRisingBorder,
        [DefaultEnglishText("Candlesticks")]
        ChartCandleRisingWick,
        /// <summary>
        /// The four chart screener density keys read Chart screener, and the four heatmap keys
        /// after them read Heatmap. Each group matches the text of the section key with the same
        /// words.
        /// </summary>
        [DefaultEnglishText("Chart screener")]
        ChartScreenerBuyDensityText,
        [DefaultEnglishText("Chart screener")]
        ChartScreenerBuyDensityBackground,
        [DefaultEnglishText("Chart screener")]
        ChartScreenerSellDensityText,
        [DefaultEnglishText("Chart screener")]
        ChartScreenerSellDensityBackground,
        [DefaultEnglishText("Heatmap")]
        ChartHeatmapBuyDensityText,
        [DefaultEnglishText("Heatmap")]
        ChartHeatmapBuyDensityBackground,
        [DefaultEnglishText("Heatmap")]
        ChartHeatmapSellDensityText,
        [DefaultEnglishText("Heatmap")]
        ChartHeatmapSellDensityBackground,
        [DefaultEnglishText("Status bar")]
        AppearanceSectionStatusBar,
        /// <summary>
        /// The four horizontal ray and level label keys share Frontier price labels, and the four
        /// ruler keys after them share Ruler.
        /// </summary>
        [DefaultEnglishText("Frontier price labels")]
        ChartHorizontalRayLabelText,
        [DefaultEnglishText("Frontier price labels")]
        ChartHorizontalRayLabelBackground,
        [DefaultEnglishText("Frontier price labels")]
        ChartLevelLabelText,
        [DefaultEnglishText("Frontier price labels")]
        ChartLevelLabelBackground,
        [DefaultEnglishText("Ruler")]
        ChartRulerBackgroundLong,
        [DefaultEnglishText("Ruler")]
        ChartRulerBackgroundShort,
        [DefaultEnglishText("Ruler")]
        ChartRulerLineLong,
        [DefaultEnglishText("Ruler")]
        ChartRulerLineShort,
        /// <summary>
        /// ScreenerBidDensityText and ScreenerAskDensityText carry the same text.
        /// </summary>
        [DefaultEnglishText("Screener watchlist text")]
        ScreenerBidDensityText,
        [DefaultEnglishText("Screener watchlist text")]
        ScreenerAskDensityText,


        [DefaultEnglishText("Cells")]
        LevelTriggeredBorderInstrument,
        [DefaultEnglishText("Tabs")]
        LevelTriggeredBorderTab,
        [DefaultEnglishText("Highlight instruments with triggered level cells")]
        EnableLevelTriggeredInstrumentHighlight,
        [DefaultEnglishText("Highlight tabs with triggered levels")]
        EnableLevelTriggeredTabHighlight,
        [DefaultEnglishText("Level triggered")]
        LevelTriggeredConfiguration,
        [DefaultEnglishText("Auto scroll")]
        AutoScroll,
        [DefaultEnglishText("Auto open triggered level tabs")]
        EnableLevelTriggeredTabOpen,
        [DefaultEnglishText("Highlight repeat count")]
        LevelTriggeredHighlightRepeatCount,


        [DefaultEnglishText("Watchlist toggle symbol search")]
        WatchlistToggleSymbolSearchAction,

        /// <summary>
        /// The attribute text ends with a question mark and a parenthetical note. It is stored as
        /// one string.
        /// </summary>
        [DefaultEnglishText("Only use hardcoded quote volume? (for supported exchanges only)")]
        ScreenerHardcodedVolume,
        [DefaultEnglishText("Exchanges whitelist configuration")]
        ScreenerExchangesConfiguration,
        [DefaultEnglishText("Use hardcoded ticker volume")]
        ScreenerUseHardcodedVolume,
        [DefaultEnglishText("Base klines volume")]
        ScreenerBaseVolume,


        [DefaultEnglishText("Show funding")]
        NatrShowFund,
        [DefaultEnglishText("Show mark price")]
        NatrShowMarkPrice,
        [DefaultEnglishText("Show index price")]
        NatrShowIndexPrice,
        [DefaultEnglishText("Show price")]
        NatrShowPrice,

        /// <summary>
        /// ChartCrosshairSection reads Crosshair, the same as the Crosshair drawing tool near the
        /// end.
        /// </summary>
        [DefaultEnglishText("Crosshair")]
        ChartCrosshairSection,

        /// <summary>
        /// The line style options Solid, Dashed, Dash dots and Dots follow the style and thickness
        /// labels in one contiguous run.
        /// </summary>
        [DefaultEnglishText("Line style")]
        CrosshairLineStyleText,
        [DefaultEnglishText("Line thickness")]
        CrosshairLineThicknessText,
        [DefaultEnglishText("Solid")]
        CrosshairLineStyleSolid,
        [DefaultEnglishText("Dashed")]
        CrosshairLineStyleDashed,
        [DefaultEnglishText("Dash dots")]
        CrosshairLineStyleDashDots,
        [DefaultEnglishText("Dots")]
        CrosshairLineStyleDots,
        [DefaultEnglishText("Show time remaining")]
        ShowCrosshairTimeRemaining,

        [DefaultEnglishText("Funding level")]
        FundingLevelConfiguration,
        [DefaultEnglishText("Show within minutes")]
        FundingLevelShowWithinMinutes,
        [DefaultEnglishText("Min percent")]
        FundingLevelMinPercent,
        [DefaultEnglishText("Funding level color")]
        OrderBookFundingLevelColor,
        [DefaultEnglishText("Funding level text color")]
        OrderBookFundingLevelTextColor,
        [DefaultEnglishText("Watchlist funding value threshold")]
        WatchlistFundingThreshold,
        /// <summary>
        /// The funding short key passes a second string, like the other watchlist short codes with
        /// two strings.
        /// </summary>
        [DefaultEnglishText("F", "Funding rate threshold")]
        WatchlistFundingShort,


        [DefaultEnglishText("Cerberus Connections")]
        ConnectionsSettingsConfigurationGroupName,
        [DefaultEnglishText("Notifies when instant volume of a pair is above the specified one")]
        ScreenerVolumeExpandThresholdHint,
        [DefaultEnglishText("Disconnect")]
        Disconnect,

        [DefaultEnglishText("Outline")]
        TickOutline,
        [DefaultEnglishText("Show tick outline")]
        ShowTickOutline,
        [DefaultEnglishText("Rising tick outline")]
        TickOutlineBid,
        [DefaultEnglishText("Falling tick outline")]
        TickOutlineAsk,

        /// <summary>
        /// BoldLargeVolumeFontText and BoldExtraLargeVolumeFontText share the text Bold volume
        /// font.
        /// </summary>
        [DefaultEnglishText("Bold volume font")]
        BoldLargeVolumeFontText,
        [DefaultEnglishText("Bold volume font")]
        BoldExtraLargeVolumeFontText,
        /// <summary>
        /// OverlayClocksConfiguration reads Overlay clocks, the same as
        /// AppearanceSectionOverlayClocks.
        /// </summary>
        [DefaultEnglishText("Overlay clocks")]
        OverlayClocksConfiguration,
        [DefaultEnglishText("Announce new hour (sound/voice)")]
        OverlayClocksSpeakOnHourTransition,
        [DefaultEnglishText("Announce 5 min before funding")]
        OverlayClocksSpeakOnFiveMinBeforeFunding,
        [DefaultEnglishText("Announce 15 min before funding")]
        OverlayClocksSpeakOnFifteenMinBeforeFunding,
        [DefaultEnglishText("Announce new 5 minute block (sound/voice)")]
        OverlayClocksSpeakOnFiveMinTransition,
        [DefaultEnglishText("Announce new 4 hour block (sound/voice)")]
        OverlayClocksSpeakOnFourHourTransition,
        [DefaultEnglishText("Minutes before event to announce")]
        OverlayClocksMinutesBeforeEvent,
        [DefaultEnglishText("Text-to-speech voice")]
        OverlayClocksTtsVoiceName,
        [DefaultEnglishText("Sound file")]
        OverlayClocksSoundFilePath,
        [DefaultEnglishText("Hour announcement")]
        OverlayClocksSpokenTextHourTransition,
        [DefaultEnglishText("5 minute announcement")]
        OverlayClocksSpokenTextFiveMinTransition,
        [DefaultEnglishText("4 hour announcement")]
        OverlayClocksSpokenTextFourHourTransition,
        [DefaultEnglishText("5 minutes before event announcement")]
        OverlayClocksSpokenTextFiveMinBeforeFunding,
        [DefaultEnglishText("15 minutes before event announcement")]
        OverlayClocksSpokenTextFifteenMinBeforeFunding,
        [DefaultEnglishText("Time font family")]
        OverlayClocksTimeFontFamily,
        [DefaultEnglishText("Time font size")]
        OverlayClocksTimeFontSize,
        [DefaultEnglishText("Pair font family")]
        OverlayClocksPairFontFamily,
        [DefaultEnglishText("Pair font size")]
        OverlayClocksPairFontSize,
        [DefaultEnglishText("Spoken text")]
        OverlayClocksSpokenTextSectionTitle,
        /// <summary>
        /// The braces here name words, not numbers. If this string were passed as the format to
        /// string.Format, a placeholder like {symbol} would throw a FormatException. As plain text
        /// it shows the braces as written.
        /// </summary>
        [DefaultEnglishText("Placeholders: {symbol}, {fundingTimeMinutes}, {timespanToFunding}")]
        OverlayClocksSpokenTextHint,
        /// <summary>
        /// The same named braces appear here with a list of file extensions. The string is one
        /// sentence pair with no escapes.
        /// </summary>
        [DefaultEnglishText("Use {symbol}, {fundingTimeMinutes} or {timespanToFunding} if needed. Supported file types: .wav, .mp3, .ogg, .flac.")]
        OverlayClocksSoundFileHint,
        [DefaultEnglishText("+ Add overlay clock")]
        AddOverlayClock,
        [DefaultEnglishText("Spoken phrases")]
        OverlayClocksSpokenPhrasesTitle,
        /// <summary>
        /// OverlayClocksVoiceModeTts and OverlayClocksVoiceModeCustom are adjacent options.
        /// SoundPlaybackModeTts later repeats the word Text-to-speech with a hyphenated spelling.
        /// </summary>
        [DefaultEnglishText("Text to speech")]
        OverlayClocksVoiceModeTts,
        [DefaultEnglishText("Custom sound file")]
        OverlayClocksVoiceModeCustom,
        [DefaultEnglishText("Passes each phrase directly to the chosen TTS voice")]
        OverlayClocksPreviewText,
        /// <summary>
        /// The range in this text uses an en dash, a non-ASCII character. The source file's
        /// encoding must keep it intact for the text to show correctly.
        /// </summary>
        [DefaultEnglishText("Seconds before event (1–60)")]
        OverlayClocksSecondsBeforeEvent,
        [DefaultEnglishText("Play every second for the last N seconds before the event")]
        OverlayClocksTickEverySecondUntilEvent,
        [DefaultEnglishText("Per-second tick (before event)")]
        OverlayClocksEventTickSectionTitle,
        [DefaultEnglishText("Sound file that plays once per second during the countdown window")]
        OverlayClocksTickSoundFile,
        [DefaultEnglishText("Tick volume")]
        OverlayClocksTickSoundVolume,
        [DefaultEnglishText("Play current")]
        OverlayClocksPlayCurrentSound,
        [DefaultEnglishText("Text-to-speech")]
        OverlayClocksTtsSectionTitle,
        [DefaultEnglishText("TTS volume")]
        OverlayClocksTtsVolume,
        [DefaultEnglishText("Play example")]
        OverlayClocksPlayTtsExample,
        [DefaultEnglishText("Show trading pair")]
        OverlayClocksShowPairUnderClock,
        [DefaultEnglishText("TTS unavailable, writing a file...")]
        OverlayClocksTtsError403,
        [DefaultEnglishText("Playing speech...")]
        OverlayClocksTtsPlaying,
        [DefaultEnglishText("Introduce an example")]
        OverlayClocksTtsExampleEmpty,
        /// <summary>
        /// This text contains an em dash, again a non-ASCII character kept as part of the string.
        /// </summary>
        [DefaultEnglishText("Volume is at zero — TTS is inaudible")]
        OverlayClocksTtsVolumeZeroHint,
        [DefaultEnglishText("Overlay clocks")]
        AppearanceSectionOverlayClocks,
        [DefaultEnglishText("Time text colour")]
        OverlayClockTimeTextColor,
        [DefaultEnglishText("Pair text colour")]
        OverlayClockPairTextColor,

        [DefaultEnglishText("Visual display")]
        VisualDisplaySectionName,
        [DefaultEnglishText("Window display mode")]
        WindowDisplayModeLabel,
        [DefaultEnglishText("Windowed")]
        WindowDisplayModeWindowed,
        [DefaultEnglishText("Fullscreen")]
        WindowDisplayModeFullscreen,
        [DefaultEnglishText("Aggregated set chart position")]
        AggregatedSetChartPositionLabel,
        [DefaultEnglishText("Top")]
        ChartPositionTop,
        [DefaultEnglishText("Bottom")]
        ChartPositionBottom,
        [DefaultEnglishText("Auto levels distance filter enabled")]
        AutoLevelsDistanceFilterEnabled,
        [DefaultEnglishText("Auto level max distance from price (%)")]
        AutoLevelsDistanceFilterPercent,
        /// <summary>
        /// EnableMcpLocalServer and McpLocalServerSection share the text Local MCP server.
        /// </summary>
        [DefaultEnglishText("Local MCP server")]
        EnableMcpLocalServer,
        [DefaultEnglishText("Bearer token")]
        McpLocalBearerToken,
        [DefaultEnglishText("MCP endpoint")]
        McpLocalServerUrl,
        [DefaultEnglishText("URL exposed to MCP clients (configured port, not ephemeral)")]
        McpLocalServerUrlHint,
        [DefaultEnglishText("Copy URL")]
        CopyMcpLocalServerUrl,
        [DefaultEnglishText("Integrations & External APIs")]
        ExternalIntegrationsServerSection,
        [DefaultEnglishText("Local MCP server")]
        McpLocalServerSection,
        [DefaultEnglishText("Copy token")]
        McpCopyBearerToken,
        [DefaultEnglishText("Regenerate token")]
        McpRegenerateBearerToken,
        /// <summary>
        /// The three token messages after the copy and regenerate actions end in exclamation marks
        /// and are separate keys.
        /// </summary>
        [DefaultEnglishText("Bearer Token Copied!")]
        McpBearerTokenCopySuccess,
        [DefaultEnglishText("Bearer Token Regenerated!")]
        McpBearerTokenRegenerateSuccess,
        [DefaultEnglishText("No Bearer Token to Copy!")]
        McpBearerTokenNothingToCopy,
        [DefaultEnglishText("Skip sound & TTS until funding rate meets threshold")]
        OverlayClocksFundingVoiceMinRateEnabled,
        [DefaultEnglishText("Minimum absolute funding rate to enable the sound/TTS announcement (%)")]
        OverlayClocksFundingVoiceMinRatePercent,

        [DefaultEnglishText("Screener density events")]
        ScreenerVoiceAnnouncementSection,
        [DefaultEnglishText("Announce density proximity until the price moves on")]
        ScreenerSpeakOnDensityNearbyVoice,
        [DefaultEnglishText("Announce screener rule alerts (high/low thresholds) until the rule is no longer satisfied")]
        ScreenerSpeakOnRuleAlertsVoice,
        [DefaultEnglishText("Announce new level appearance")]
        ScreenerSpeakOnNewDensityVoice,
        [DefaultEnglishText("New density opening alert")]
        ScreenerAlertsNewDensity,
        [DefaultEnglishText("New bid level")]
        ScreenerNewDensitySideBid,
        [DefaultEnglishText("New ask level")]
        ScreenerNewDensitySideAsk,
        [DefaultEnglishText("TTS voice name")]
        ScreenerTtsVoiceNameField,

        [DefaultEnglishText("Show filled orders")]
        ShowFilledOrders,

        [DefaultEnglishText("Lock drawing / keep hover highlight")]
        LockDrawingHint,
        [DefaultEnglishText("Lock drawing / unlock drawing")]
        UnlockDrawingHint,

        [DefaultEnglishText("Outline thickness")]
        DrawingOutlineThicknessLabel,
        [DefaultEnglishText("Outline colour")]
        DrawingOutlineColorLabel,
        [DefaultEnglishText("Reset outline to theme")]
        DrawingOutlineResetToThemeButton,

        [DefaultEnglishText("Neon Abyss")]
        NeonAbyssApplicationTheme,
        [DefaultEnglishText("Fjord")]
        FjordApplicationTheme,
        [DefaultEnglishText("Limestone")]
        LimestoneApplicationTheme,

        [DefaultEnglishText("Order level thickness")]
        OrderBookLevelThicknessText,
        [DefaultEnglishText("Full row")]
        OrderBookLevelThicknessFullRow,

        [DefaultEnglishText("Profit and loss bar style")]
        OrderBookPnlBarStyleText,
        [DefaultEnglishText("Beside price")]
        OrderBookPnlBarStyleBesidePrice,
        [DefaultEnglishText("Over price")]
        OrderBookPnlBarStyleOverPrice,

        [DefaultEnglishText("Position opened")]
        PositionOpenedSound,
        [DefaultEnglishText("Position closed")]
        PositionClosedSound,
        [DefaultEnglishText("Stop-loss / Take-profit triggered")]
        StopLossOrTakeProfitTriggeredSound,

        /// <summary>
        /// Six session sounds are declared opening first then closing, in the same region order
        /// each time.
        /// </summary>
        [DefaultEnglishText("Asian session opened")]
        AsianSessionOpenSound,
        [DefaultEnglishText("European session opened")]
        EuropeanSessionOpenSound,
        [DefaultEnglishText("American session opened")]
        AmericanSessionOpenSound,
        [DefaultEnglishText("Asian session closed")]
        AsianSessionCloseSound,
        [DefaultEnglishText("European session closed")]
        EuropeanSessionCloseSound,
        [DefaultEnglishText("American session closed")]
        AmericanSessionCloseSound,

        /// <summary>
        /// The playback mode text lists four file extensions separated by slashes with spaces.
        /// </summary>
        [DefaultEnglishText("File (.wav / .mp3 / .ogg / .flac)")]
        SoundPlaybackModeCustom,
        [DefaultEnglishText("Text-to-speech")]
        SoundPlaybackModeTts,
        [DefaultEnglishText("Phrase to speak")]
        SoundTtsText,
        [DefaultEnglishText("Voice")]
        SoundTtsVoiceName,
        /// <summary>
        /// SoundsSectionGeneral reads General, the same as HotkeysCategoryGeneral,
        /// AppearanceApplicationTabName and AppearanceSectionGeneral.
        /// </summary>
        [DefaultEnglishText("General")]
        SoundsSectionGeneral,
        [DefaultEnglishText("Trading")]
        SoundsSectionTrading,
        [DefaultEnglishText("Trading sessions")]
        SoundsSectionTradingSessions,

        //RSI, Open Interest, Horizontal Volume indicators
        [DefaultEnglishText("RSI", "Relative Strength Index")]
        Rsi,
        /// <summary>
        /// RsiPeriod and the RSI settings after it pass two strings each: a short label and a
        /// longer label naming RSI. The colour members from RsiColorLine on pass only one, except
        /// RsiColorBandFill.
        /// </summary>
        [DefaultEnglishText("Period", "RSI Period")]
        RsiPeriod,
        [DefaultEnglishText("Overbought", "RSI Overbought Threshold")]
        RsiOverbought,
        [DefaultEnglishText("Oversold", "RSI Oversold Threshold")]
        RsiOversold,
        [DefaultEnglishText("Pane height", "RSI Pane Height")]
        RsiPaneHeight,
        [DefaultEnglishText("MA enabled", "RSI MA Enabled")]
        RsiMaEnabled,
        [DefaultEnglishText("MA period", "RSI MA Period")]
        RsiMaPeriod,
        [DefaultEnglishText("MA type", "RSI MA Type")]
        RsiMaType,
        [DefaultEnglishText("RSI line")]
        RsiColorLine,
        [DefaultEnglishText("MA line")]
        RsiColorMaLine,
        [DefaultEnglishText("Overbought line")]
        RsiColorOverboughtLine,
        [DefaultEnglishText("Oversold line")]
        RsiColorOversoldLine,
        [DefaultEnglishText("Midline")]
        RsiColorMidline,
        [DefaultEnglishText("Band fill", "RSI band fill colour")]
        RsiColorBandFill,
        [DefaultEnglishText("Axis text")]
        RsiColorAxis,

        /// <summary>
        /// OpenInterest passes a second string that repeats the first with different
        /// capitalization.
        /// </summary>
        [DefaultEnglishText("Open interest", "Open Interest")]
        OpenInterest,
        [DefaultEnglishText("Open interest line")]
        OpenInterestColorLine,
        [DefaultEnglishText("Open interest axis text")]
        OpenInterestColorAxis,

        /// <summary>
        /// HorizontalVolumeProfile passes two strings. The earlier HorizontalVolume member passes
        /// one string with the same first text.
        /// </summary>
        [DefaultEnglishText("Horizontal volume", "Horizontal Volume Profile")]
        HorizontalVolumeProfile,
        [DefaultEnglishText("Volume profile line")]
        HorizontalVolumeProfileColorLine,
        [DefaultEnglishText("Volume profile bars")]
        HorizontalVolumeProfileColorBars,

        //Screener & watchlist heatmap filter
        [DefaultEnglishText("Heat map filter")]
        HeatmapFilterTitle,

        [DefaultEnglishText("Copy ticker")]
        CopyTicker,

        /// <summary>
        /// DecreasePrecisionHint and DecreasePrecisionAction carry the same text, and the hint is
        /// declared first.
        /// </summary>
        [DefaultEnglishText("Decrease price precision")]
        DecreasePrecisionHint,
        [DefaultEnglishText("Decrease price precision")]
        DecreasePrecisionAction,

        /// <summary>
        /// SellAction and SellHint both read Sell. The same pattern of equal texts holds for the
        /// sell stop-market, sell stop-limit and set signal level pairs below.
        /// </summary>
        [DefaultEnglishText("Sell")]
        SellAction,
        [DefaultEnglishText("Sell")]
        SellHint,
        [DefaultEnglishText("Sell by position quantity")]
        SellByPositionQuantityAction,
        [DefaultEnglishText("Sell using my existing position's quantity")]
        SellByPositionQuantityHint,
        [DefaultEnglishText("Place sell stop-market level orders")]
        PlaceSellStopMarketOrdersAction,
        [DefaultEnglishText("Place sell stop-market level orders")]
        PlaceSellStopMarketOrdersHint,
        [DefaultEnglishText("Place sell stop-limit level orders")]
        PlaceSellStopLimitOrdersAction,
        [DefaultEnglishText("Place sell stop-limit level orders")]
        PlaceSellStopLimitOrdersHint,
        [DefaultEnglishText("Set signal level")]
        SetSignalLevelAction,
        [DefaultEnglishText("Set signal level")]
        SetSignalLevelHint,

        [DefaultEnglishText("Density stop market sell")]
        DensityStopMarketSellAction,
        [DefaultEnglishText("Places market sell once price reaches the specified distance over density relative to your settings, then resets state")]
        DensityStopMarketSellHint,

        [DefaultEnglishText("Decrease dynamic precision")]
        DecreaseDynamicPrecisionAction,
        [DefaultEnglishText("Decreases the dynamic precision factor")]
        DecreaseDynamicPrecisionHint,

        [DefaultEnglishText("Decrease multiplier modifier value")]
        DecreaseBaseValueModifierAction,
        [DefaultEnglishText("Decrease multiplier modifier value for base dynamic calculation type")]
        DecreaseBaseValueModifierHint,
        [DefaultEnglishText("Decrease base value")]
        DecreaseBaseValueAction,
        [DefaultEnglishText("Decrease base value for current dynamic calculation type")]
        DecreaseBaseValueHint,
        [DefaultEnglishText("Decrease trailing stop callback rate")]
        DecreaseTrailingStopCallbackRateAction,
        [DefaultEnglishText("Decrease trailing stop callback rate by 1 step.")]
        DecreaseTrailingStopCallbackRateHint,
        [DefaultEnglishText("Decrease price cluster interval")]
        DecreaseClusterIntervalAction,
        /// <summary>
        /// This string is identical to IncreaseClusterIntervalHint, including all four \n line
        /// breaks.
        /// </summary>
        [DefaultEnglishText("Increases the time distance between the closest trades with the same side\nEqual&Less than 0.05 - Same ms\nEqual&Less than 1 - One tenth of the second\nEqual&Less than 2 - Same second\net cetera..")]
        DecreaseClusterIntervalHint,
        [DefaultEnglishText("Decrease heatmap 24h value modifier")]
        DecreaseHeatmapBaseValueMultiplierAction,
        [DefaultEnglishText("Decreases the heatmap's 24h value modifier by 1x")]
        DecreaseHeatmapBaseValueMultiplierHint,


        [DefaultEnglishText("Automatic dollar quantity of opening stop-loss order")]
        AutoDollarSl,

        [DefaultEnglishText("Show Trade Counter")]
        ShowTradeCounter,

        [DefaultEnglishText("Trade Counter interval")]
        TradeCounterSeconds,

        [DefaultEnglishText("Favorite intervals")]
        FavoriteIntervals,

        /// <summary>
        /// TradingPanelTooltip and TradingPanelSection carry the same text.
        /// </summary>
        [DefaultEnglishText("Trading panel")]
        TradingPanelTooltip,
        [DefaultEnglishText("Limit")]
        TradingPanelOrderTypeLimit,
        [DefaultEnglishText("Market")]
        TradingPanelOrderTypeMarket,
        [DefaultEnglishText("Total")]
        TradingPanelTotal,
        [DefaultEnglishText("Size")]
        TradingPanelSize,
        [DefaultEnglishText("Conditional")]
        TradingPanelOrderTypeConditional,
        [DefaultEnglishText("Trigger Price")]
        TradingPanelTriggerPrice,
        [DefaultEnglishText("Limit Price")]
        TradingPanelConditionalSubLimit,
        /// <summary>
        /// TradingPanelConditionalSubMarket reads Market, the same as TradingPanelOrderTypeMarket
        /// and the Market member near the top.
        /// </summary>
        [DefaultEnglishText("Market")]
        TradingPanelConditionalSubMarket,
        /// <summary>
        /// TradingPanelInSpreadTooltip and TradingPanelInSpreadLabel carry the same text.
        /// </summary>
        [DefaultEnglishText("In spread")]
        TradingPanelInSpreadTooltip,
        [DefaultEnglishText("In spread")]
        TradingPanelInSpreadLabel,
        [DefaultEnglishText("TP / SL")]
        TradingPanelTpSl,
        [DefaultEnglishText("Take Profit")]
        TradingPanelTakeProfit,
        [DefaultEnglishText("Stop Loss")]
        TradingPanelStopLoss,
        [DefaultEnglishText("Reduce only")]
        TradingPanelReduceOnly,
        [DefaultEnglishText("Buy / Long")]
        TradingPanelBuyLong,
        [DefaultEnglishText("Sell / Short")]
        TradingPanelSellShort,
        [DefaultEnglishText("Pick order book price level")]
        TradingPanelPickPriceTooltip,
        [DefaultEnglishText("Leverage")]
        TradingPanelLeveragePopupTitle,
        [DefaultEnglishText("Trading panel")]
        TradingPanelSection,

        [DefaultEnglishText("Background")]
        ChartTradingPanelBackground,
        [DefaultEnglishText("Border")]
        ChartTradingPanelBorder,
        [DefaultEnglishText("Buy")]
        ChartTradingPanelBuyButton,
        [DefaultEnglishText("Sell")]
        ChartTradingPanelSellButton,
        [DefaultEnglishText("Leverage badge")]
        ChartTradingPanelLeverageBackground,
        [DefaultEnglishText("In spread button")]
        ChartTradingPanelInSpreadBackground,
        [DefaultEnglishText("Show live open orders as price line")]
        ChartShowOrdersHorizontalLine,
        [DefaultEnglishText("Drag TP/SL marker to amend")]
        ChartAllowOrderDrag,
        [DefaultEnglishText("Separator lines")]
        ChartTradingPanelSeparator,
        [DefaultEnglishText("General text")]
        ChartTradingPanelText,
        [DefaultEnglishText("Highlighted text")]
        ChartTradingPanelHighlightedText,
        [DefaultEnglishText("Check box border")]
        ChartTradingPanelCheckBoxBorder,
        [DefaultEnglishText("Check box tick")]
        ChartTradingPanelCheckBoxTick,
        [DefaultEnglishText("Accent (buttons / borders)")]
        ChartTradingPanelButtonAccent,
        [DefaultEnglishText("Selected button background")]
        ChartTradingPanelButtonSelectedBackground,

        /// <summary>
        /// AutoTrendsMinTouches reads Minimum touches, the same as AutoLevelsMinTouches.
        /// </summary>
        [DefaultEnglishText("Minimum touches")]
        AutoTrendsMinTouches,
        [DefaultEnglishText("Placeholder20260505")]
        Placeholder20260505,
        [DefaultEnglishText("Distance filter enabled")]
        AutoTrendsDistanceFilterEnabled,
        [DefaultEnglishText("Maximum candles from last bar")]
        AutoTrendsDistanceFilterPercent,
        [DefaultEnglishText("Line")]
        AutoTrendsLine,
        [DefaultEnglishText("Touch tolerance")]
        AutoTrendsTouchTolerance,

        [DefaultEnglishText("Ruler quantity (by relative quantity percent)")]
        RulerVolumeAsDollars,

        [DefaultEnglishText("Toggle bottom panel visibility")]
        ToggleBottomPanelVisibilityAction,
        [DefaultEnglishText("Shows or hides the bottom trading panel")]
        ToggleBottomPanelVisibilityHint,
        [DefaultEnglishText("Hide bottom panel")]
        HideBottomPanel,

        [DefaultEnglishText("Create new screener")]
        CreateNewScreener,
        [DefaultEnglishText("Create new alert")]
        CreateNewAlert,
        [DefaultEnglishText("Create new watchlist")]
        CreateNewWatchlist,

        [DefaultEnglishText("Open interest histogram")]
        OpenInterestHistogram,
        [DefaultEnglishText("Open interest histogram rising")]
        OpenInterestHistogramColorRising,
        [DefaultEnglishText("Open interest histogram falling")]
        OpenInterestHistogramColorFalling,

        /// <summary>
        /// The Stochastic settings and colours are declared together. Each colour key's text begins
        /// with the word Stochastic.
        /// </summary>
        [DefaultEnglishText("Stochastic oscillator")]
        Stochastic,
        [DefaultEnglishText("Stochastic %K period")]
        StochasticKPeriod,
        [DefaultEnglishText("Stochastic %D period")]
        StochasticDPeriod,
        [DefaultEnglishText("Stochastic smoothing")]
        StochasticSmoothing,
        [DefaultEnglishText("Stochastic overbought threshold")]
        StochasticOverbought,
        [DefaultEnglishText("Stochastic oversold threshold")]
        StochasticOversold,
        [DefaultEnglishText("Stochastic pane height")]
        StochasticPaneHeight,
        [DefaultEnglishText("Stochastic %K line")]
        StochasticColorKLine,
        [DefaultEnglishText("Stochastic %D line")]
        StochasticColorDLine,
        [DefaultEnglishText("Stochastic overbought line")]
        StochasticColorOverboughtLine,
        [DefaultEnglishText("Stochastic oversold line")]
        StochasticColorOversoldLine,
        [DefaultEnglishText("Stochastic midline")]
        StochasticColorMidline,
        [DefaultEnglishText("Stochastic band fill")]
        StochasticColorBandFill,
        [DefaultEnglishText("Stochastic axis text")]
        StochasticColorAxis,

        [DefaultEnglishText("Signal trend line")]
        ChartSignalTrendLine,
        [DefaultEnglishText("Triggered signal trend line")]
        ChartTriggeredSignalTrendLine,
        [DefaultEnglishText("Draw signal trend level")]
        DrawSignalTrendLevel,
        [DefaultEnglishText("Draws a signal level with a connected trend line between clicks")]
        DrawSignalTrendLevelHint,
        [DefaultEnglishText("Draws a ruler between the mouse press and release")]
        DrawRulerHint,
        [DefaultEnglishText("Draw rectangle")]
        DrawRectangle,
        [DefaultEnglishText("Draws a free-form rectangle between the mouse press and release")]
        DrawRectangleHint,

        [DefaultEnglishText("Increase price precision in screener for smaller value pairs by two steps")]
        IncreaseScreenerPrecisionHint,
        [DefaultEnglishText("Decrease price precision in screener for smaller value pairs by two steps")]
        DecreaseScreenerPrecisionHint,
        [DefaultEnglishText("Show price as delta")]
        NatrShowPriceAsDelta,

        /// <summary>
        /// The buy and sell all-exchanges actions are followed by their hints in the same
        /// buy-then-sell order.
        /// </summary>
        [DefaultEnglishText("Buy market order (all exchanges)")]
        BuyMarketOrderAllExchangesAction,
        [DefaultEnglishText("Sell market order (all exchanges)")]
        SellMarketOrderAllExchangesAction,
        [DefaultEnglishText("Places a market buy order for this instrument and the same symbol on every other open tab, reusing each tab's last used order type and size")]
        BuyMarketOrderAllExchangesHint,
        [DefaultEnglishText("Places a market sell order for this instrument and the same symbol on every other open tab, reusing each tab's last used order type and size")]
        SellMarketOrderAllExchangesHint,
        [DefaultEnglishText("Show price as 24 hour change")]
        NatrShowPriceAs24hChange,
        [DefaultEnglishText("Show age of a ray last touch in the order book")]
        OrderBookShowRayTimeAgeLabel,
        [DefaultEnglishText("Automatically switch tab to corresponding exchange type based on selected instrument")]
        AggregatedSetAutoSwitchTab,
        [DefaultEnglishText("Use instrument of the selected type")]
        AggregatedSetSingleTab,
        [DefaultEnglishText("Order book compression in Aggregated Set (%)")]
        AggregatedSetOrderBookCompressionPercent,
        [DefaultEnglishText("Show quantity of ruler ticks, vol+fee on mouseup event and actual leverage")]
        AlwaysShowRulerQuantity,
        [DefaultEnglishText("Maximum distance between densities to be combined (%)")]
        ScreenerMaxDensityMergeDistance,
        [DefaultEnglishText("Show SL/TP badge on order lines")]
        ShowSlTpPnlBadge,
        [DefaultEnglishText("Combine density width (%)")]
        ChartScreenerDensityCombineWithin,
        /// <summary>
        /// The display mode label comes first and its two options, currency and percent, follow in
        /// one run.
        /// </summary>
        [DefaultEnglishText("SL/TP badge display mode")]
        SlTpPnlBadgeDisplayMode,
        [DefaultEnglishText("Account currency")]
        SlTpPnlBadgeDisplayModeCurrency,
        [DefaultEnglishText("Percent")]
        SlTpPnlBadgeDisplayModePercent,
        [DefaultEnglishText("Projected profit background")]
        SlTpPnlBadgeProfitBackgroundColor,
        [DefaultEnglishText("Projected profit text")]
        SlTpPnlBadgeProfitTextColor,
        [DefaultEnglishText("Projected loss background")]
        SlTpPnlBadgeLossBackgroundColor,
        [DefaultEnglishText("Projected loss text")]
        SlTpPnlBadgeLossTextColor,

        /// <summary>
        /// TradeVolumes passes a second string, so its attribute holds two strings.
        /// </summary>
        [DefaultEnglishText("Trade volumes", "Trading trades counter")]
        TradeVolumes,

        //Break-even stop offset style
        [DefaultEnglishText("Break-even stop style")]
        BreakEvenStopStyle,
        [DefaultEnglishText("Break-even price + offset")]
        BreakEvenStopStyleByBreakEvenPrice,
        [DefaultEnglishText("Entry price + offset")]
        BreakEvenStopStyleByEntryWithOffset,
        [DefaultEnglishText("Price offset from break-even (%)")]
        BreakEvenStopOffsetPercent,


        [DefaultEnglishText("Toggle title bar visibility")]
        ToggleTitleBarVisibilityAction,
        [DefaultEnglishText("Shows or hides the window title bar (top sections with application title and window controls)")]
        ToggleTitleBarVisibilityHint,

        /// <summary>
        /// AutoCascadeOrders reads Cascade orders, the same as CascadeOrdersAction.
        /// </summary>
        [DefaultEnglishText("Cascade orders")]
        AutoCascadeOrders,
        [DefaultEnglishText("On position new/open/updated/increased")]
        UseAutoCascadeOrders,
        [DefaultEnglishText("New order quantity (%)")]
        AutoCascadeOrderQuantityPercent,

        [DefaultEnglishText("Pairs density alert")]
        ScreenerAlertsNewDensityEnabled,
        [DefaultEnglishText("Additionally notifies when the nearby levels are found with notification settings from density bar section")]
        ScreenerAlertsNewDensityEnabledHint,

        //Chart panel visibility & workspace shortcuts
        [DefaultEnglishText("Toggle chart top panel visibility")]
        ToggleChartTopPanelVisibilityAction,
        /// <summary>
        /// Each toggle, close and switch action in this group is directly followed by its hint.
        /// </summary>
        [DefaultEnglishText("Shows or hides the top panel (toolbar with settings and indicators) of the chart bound to the last mouse movement")]
        ToggleChartTopPanelVisibilityHint,
        [DefaultEnglishText("Toggle all charts top panel visibility")]
        ToggleAllChartsTopPanelVisibilityAction,
        [DefaultEnglishText("Shows or hides the top panel of every chart panel of the active workspace")]
        ToggleAllChartsTopPanelVisibilityHint,
        [DefaultEnglishText("Close hovered workspace")]
        CloseHoveredWorkspaceAction,
        [DefaultEnglishText("Closes the workspace underneath the mouse cursor")]
        CloseHoveredWorkspaceHint,
        [DefaultEnglishText("Switch to next workspace")]
        SwitchToNextWorkspaceAction,
        [DefaultEnglishText("Switches to the next workspace tab")]
        SwitchToNextWorkspaceHint,
        [DefaultEnglishText("Switch to previous workspace")]
        SwitchToPreviousWorkspaceAction,
        [DefaultEnglishText("Switches to the previous workspace tab")]
        SwitchToPreviousWorkspaceHint,
        [DefaultEnglishText("Favourites are futures first by default")]
        AggregatedSetIsFuturesFirstByDefaultText,
        /// <summary>
        /// This is the longest single sentence hint in this area. It has no line breaks, so its
        /// layout depends only on where it is shown.
        /// </summary>
        [DefaultEnglishText("The favourites list puts futures exchanges above spot exchanges when exchanges are added or reordered, so their aggregated ladder rows follow the same futures-first/spot-after order. The reset button restores the default grouping.")]
        AggregatedSetIsFuturesFirstByDefaultHint,
        [DefaultEnglishText("Changes depending on the selected exchange instrument")]
        AggregatedSetExchangeReorderHint,
        [DefaultEnglishText("Disable smooth outlines")]
        DisableCandleAntialiasing,
        [DefaultEnglishText("Volume thresholds")]
        OrderBookVolumeThresholdsText,
        [DefaultEnglishText("Defaults by exchange and market type")]
        OrderBookDefaultsByExchangeMarketText,
        [DefaultEnglishText("Defaults apply to every workspace using the same exchange and market type that hasn't had its volume thresholds changed manually.")]
        OrderBookDefaultsGlobalScopeText,
        [DefaultEnglishText("Apply to current workspace")]
        ApplyOrderBookCompressionToWorkspaceAction,
        [DefaultEnglishText("Applies the defaults above to every order book of the active workspace, resetting the current volume thresholds and compression. The increase and decrease hotkeys use the workspace's current values afterwards.")]
        ApplyOrderBookCompressionToWorkspaceHint,
        [DefaultEnglishText("Default compression on new order books (%)")]
        WorkspaceDefaultOrderBookCompressionPercentText,
        [DefaultEnglishText("Applied to order books added to the active workspace.")]
        WorkspaceDefaultOrderBookCompressionPercentHint,
        /// <summary>
        /// IncreaseDynamicPrecisionInWorkspaceAction carries no attribute, while its hint and the
        /// decrease pair after it do. It still takes the next value in sequence.
        /// </summary>
        IncreaseDynamicPrecisionInWorkspaceAction,
        [DefaultEnglishText("Increases the dynamic precision factor by one step for every order book of the active workspace.")]
        IncreaseDynamicPrecisionInWorkspaceHint,
        [DefaultEnglishText("Decrease dynamic precision (all order books)")]
        DecreaseDynamicPrecisionInWorkspaceAction,
        [DefaultEnglishText("Decreases the dynamic precision factor by one step for every order book of the active workspace.")]
        DecreaseDynamicPrecisionInWorkspaceHint,
        /// <summary>
        /// The text holds a {0} slot. Formatting it with string.Format needs at least one argument;
        /// with none, string.Format throws a FormatException.
        /// </summary>
        [DefaultEnglishText("in {0}")]
        DiscordPresenceDetails,
        [DefaultEnglishText("Market maker tool")]
        DiscordPresenceLargeImageText,

        [DefaultEnglishText("Place Buy Order at The Best Price")]
        PlaceLimitOrderBestPriceBuyAction,
        [DefaultEnglishText("Place Sell Order at The Best Price")]
        PlaceLimitOrderBestPriceSellAction,
        [DefaultEnglishText("Place a Buy limit order at the current best ask price.")]
        PlaceLimitOrderBestPriceBuyHint,
        [DefaultEnglishText("Place a Sell limit order at the current best bid price.")]
        PlaceLimitOrderBestPriceSellHint,
        /// <summary>
        /// From TradingPanelMargin to AutoCascadeOrdersDisabledNotification, the members carry no
        /// attribute. They still take consecutive values.
        /// </summary>
        TradingPanelMargin,
        TradingPanelFee,
        ToggleAutoCascadeOrdersAction,
        ToggleAutoCascadeOrdersHint,
        AutoCascadeOrdersEnabledNotification,
        AutoCascadeOrdersDisabledNotification,

        /// <summary>
        /// The cascade stop market members run as general, then buy, then sell. Each action is
        /// followed by its hint.
        /// </summary>
        [DefaultEnglishText("Cascade of stop market orders")]
        CascadeOfStopMarketOrders,
        [DefaultEnglishText("Place stop market orders cascade")]
        CascadeStopMarketOrdersAction,
        [DefaultEnglishText("Places a cascade of stop market orders above or below the best price levels that will be triggered when price moves there")]
        CascadeStopMarketOrdersHint,
        [DefaultEnglishText("Stop market orders cascade")]
        CascadeStopMarketOrdersActionNotification,
        [DefaultEnglishText("Place buy stop market orders cascade")]
        CascadeBuyStopMarketOrdersAction,
        [DefaultEnglishText("Places a cascade of stop market buy orders above the best price levels that will be triggered when price moves there")]
        CascadeBuyStopMarketOrdersHint,
        [DefaultEnglishText("Place sell stop market orders cascade")]
        CascadeSellStopMarketOrdersAction,
        [DefaultEnglishText("Places a cascade of stop market sell orders below the best price levels that will be triggered when price moves there")]
        CascadeSellStopMarketOrdersHint,
        /// <summary>
        /// The zoom mode label comes first, and its two options follow.
        /// </summary>
        [DefaultEnglishText("Chart zoom behaviour")]
        ChartZoomModeText,
        [DefaultEnglishText("Zoom both axes")]
        ChartZoomModeBothAxes,
        [DefaultEnglishText("Zoom only along the X axis")]
        ChartZoomModeXAxisOnly,
        [DefaultEnglishText("Copy ticker on tab click (chart)")]
        CopyTickerOnTabClickChart,
        [DefaultEnglishText("Copy ticker on tab click (order book)")]
        CopyTickerOnTabClickOrderBook,
        [DefaultEnglishText("Copy ticker on click (watchlist)")]
        CopyTickerOnClickWatchlist,
        /// <summary>
        /// The auto take profit and auto stop loss toggles, notifications and range steps follow
        /// each other closely. The two range change step members share one text.
        /// </summary>
        [DefaultEnglishText("Toggle auto take profit")]
        ToggleAutoTakeProfitAction,
        [DefaultEnglishText("Automatically add a configured take profit range to every position opened or increased")]
        ToggleAutoTakeProfitHint,
        [DefaultEnglishText("Toggle auto stop loss")]
        ToggleAutoStopLossAction,
        [DefaultEnglishText("Automatically add a configured stop loss range to every position opened or increased")]
        ToggleAutoStopLossHint,
        [DefaultEnglishText("Auto take profit enabled")]
        AutoTakeProfitEnabledNotification,
        [DefaultEnglishText("Auto take profit disabled")]
        AutoTakeProfitDisabledNotification,
        [DefaultEnglishText("Auto stop loss enabled")]
        AutoStopLossEnabledNotification,
        [DefaultEnglishText("Auto stop loss disabled")]
        AutoStopLossDisabledNotification,
        [DefaultEnglishText("Increase auto take profit range")]
        IncreaseAutoTakeProfitRangeAction,
        [DefaultEnglishText("Increases the distance of the automatically placed take profit range by one step")]
        IncreaseAutoTakeProfitRangeHint,
        [DefaultEnglishText("Decrease auto take profit range")]
        DecreaseAutoTakeProfitRangeAction,
        [DefaultEnglishText("Decreases the distance of the automatically placed take profit range by one step")]
        DecreaseAutoTakeProfitRangeHint,
        [DefaultEnglishText("Increase auto stop loss range")]
        IncreaseAutoStopLossRangeAction,
        [DefaultEnglishText("Increases the distance of the automatically placed stop loss range by one step")]
        IncreaseAutoStopLossRangeHint,
        [DefaultEnglishText("Decrease auto stop loss range")]
        DecreaseAutoStopLossRangeAction,
        [DefaultEnglishText("Decreases the distance of the automatically placed stop loss range by one step")]
        DecreaseAutoStopLossRangeHint,
        [DefaultEnglishText("Range change step (%)")]
        AutoTpRangeChangeStep,
        [DefaultEnglishText("Range change step (%)")]
        AutoSlRangeChangeStep,
        [DefaultEnglishText("Auto scale Y-axis")]
        ChartAutoScaleY,
        /// <summary>
        /// TradeTickSpacing carries no attribute, between members that do.
        /// </summary>
        TradeTickSpacing,
        // Open interest histogram texts.
        [DefaultEnglishText("increase")]
        Increase,
        [DefaultEnglishText("decrease")]
        Decrease,
        /// <summary>
        /// The text has two slots, {0} and {1}. string.Format needs at least two arguments to fill
        /// it, and fewer throw a FormatException.
        /// </summary>
        [DefaultEnglishText("OI {0}: {1}")]
        OpenInterestHistogramIndicatorDelta,
        [DefaultEnglishText("Loading...")]
        Loading,
        [DefaultEnglishText("No data")]
        NoData,
        /// <summary>
        /// The text ends with a colon and a space. Trimming it would remove that trailing space
        /// before whatever is appended after it.
        /// </summary>
        [DefaultEnglishText("Unavailable: ")]
        UnavailablePrefix,
        [DefaultEnglishText("Unknown status")]
        UnknownStatus,
        /// <summary>
        /// The B, M and K abbreviations each hold one capital letter. NAbbreviatition below holds
        /// three dots instead.
        /// </summary>
        [DefaultEnglishText("B")]
        BAbbreviation,
        [DefaultEnglishText("M")]
        MAbbreviation,
        [DefaultEnglishText("K")]
        KAbbreviation,
        [DefaultEnglishText("...")]
        NAbbreviatition,
        // Trade notification texts.
        [DefaultEnglishText("No positions found")]
        NoPositionsFound,
        [DefaultEnglishText("Nope")]
        Nope,
        /// <summary>
        /// The text is a single space, so trimming or a whitespace check turns it into an empty
        /// string.
        /// </summary>
        [DefaultEnglishText(" ")]
        TriStrConcat,
        /// <summary>
        /// One {0} slot, so string.Format needs at least one argument.
        /// </summary>
        [DefaultEnglishText("Trailing stop placed with price {0}")]
        TrailingStopPlacedWithPrice,
        [DefaultEnglishText("Applications")]
        Applications,
        [DefaultEnglishText("JalbeDex")]
        JalbeDex,
        /// <summary>
        /// The two voice system labels are adjacent keys with one-word texts.
        /// </summary>
        [DefaultEnglishText("Windows")]
        VoiceWindowsSystemName,
        [DefaultEnglishText("WebSpeech")]
        VoiceWebSpeechSystemName,
        // Order book texts.
        [DefaultEnglishText("Select currency pair")]
        SelectCurrencyPair,
        [DefaultEnglishText("Invalid value")]
        InvalidValue,
        [DefaultEnglishText("No quantity has been chosen")]
        NoQuantityHasBeenChosen,
        [DefaultEnglishText("No other order book with this instrument can trade")]
        SharedOrderBookAdaptersInactiveMessage,
        [DefaultEnglishText("Monitoring has started: a market order is placed when the density changes")]
        MonitoringHasStartedMarketPlacementMessage,
        // Chart drawing lock panel, status line and NATR board texts.
        [DefaultEnglishText("Dragging")]
        UIChart_DrawingLockDragging,
        [DefaultEnglishText("Not dragging")]
        UIChart_DrawingLockNotDragging,
        [DefaultEnglishText("Reset colour")]
        UIChart_DrawingLockColorResetTooltip,
        [DefaultEnglishText("Next candle closing")]
        HeadlineNextCandleClosing,
        /// <summary>
        /// The text repeats the member name exactly.
        /// </summary>
        [DefaultEnglishText("BTCUSDT")]
        BTCUSDT,
        /// <summary>
        /// These NATR board labels use all-capital underscore names. Enum.Parse matches them only
        /// with that exact spelling unless ignoreCase is passed.
        /// </summary>
        [DefaultEnglishText("Day vol")]
        INDICATOR_NATR_DAYVOL_LABEL,
        [DefaultEnglishText("Avg vol")]
        INDICATOR_NATR_AVGVOL_LABEL,
        [DefaultEnglishText("Corr")]
        INDICATOR_NATR_CORR_LABEL,
        [DefaultEnglishText("Mark")]
        INDICATOR_NATR_MARK_PRICE_LABEL,
        [DefaultEnglishText("Index")]
        INDICATOR_NATR_INDEX_PRICE_LABEL,
        [DefaultEnglishText("Fund")]
        INDICATOR_NATR_FUND_LABEL,
        [DefaultEnglishText("Now")]
        INDICATOR_NATR_FUND_NOW,
        /// <summary>
        /// The text is a single colon character.
        /// </summary>
        [DefaultEnglishText(":")]
        INDICATOR_NATR_FUND_COLON,
        /// <summary>
        /// NO and None differ in letters and value. Enum.Parse with ignoreCase set would still
        /// treat them as different names, since no and none are different words.
        /// </summary>
        [DefaultEnglishText("No")]
        NO,
        [DefaultEnglishText("%")]
        PERCENT,
        /// <summary>
        /// The text ends with a colon and a space, like UnavailablePrefix above.
        /// </summary>
        [DefaultEnglishText("Unsupported candle interval: ")]
        NATR_INDICATOR_INVALID_INTERVAL,
        // Chart drawing panel tools and groups.
        [DefaultEnglishText("Cursor")]
        Cursor,
        /// <summary>
        /// Crosshair shares its text with ChartCrosshairSection, and Ruler shares its text with the
        /// ruler colour keys.
        /// </summary>
        [DefaultEnglishText("Crosshair")]
        Crosshair,
        [DefaultEnglishText("Draggable crosshair")]
        DraggableCrosshair,
        [DefaultEnglishText("Annotation")]
        Annotation,
        [DefaultEnglishText("Ruler")]
        Ruler,
        [DefaultEnglishText("Filled rectangle")]
        FilledRectangle,
        [DefaultEnglishText("Filled cube")]
        FilledCube,
        [DefaultEnglishText("Maui")]
        Maui,
        [DefaultEnglishText("Median")]
        Median,
        [DefaultEnglishText("Other")]
        Other,
        [DefaultEnglishText("Vector")]
        Vector,
        // Symbol states shown by the pair overlay.
        [DefaultEnglishText("Unknown")]
        CommonSymbolStatusUnknown,
        /// <summary>
        /// The symbol states from Unknown to Post only are consecutive keys with wording. They are
        /// separate from the earlier status names that carry no attribute.
        /// </summary>
        [DefaultEnglishText("Active")]
        CommonSymbolStatusActive,
        [DefaultEnglishText("Inactive")]
        CommonSymbolStatusInactive,
        [DefaultEnglishText("Upcoming")]
        CommonSymbolStatusUpcoming,
        [DefaultEnglishText("Trading")]
        CommonSymbolStatusTrading,
        [DefaultEnglishText("Suspended")]
        CommonSymbolStatusSuspended,
        [DefaultEnglishText("Break")]
        CommonSymbolStatusBreak,
        [DefaultEnglishText("Pre-trading")]
        CommonSymbolStatusPreTrading,
        [DefaultEnglishText("Listed")]
        CommonSymbolStatusListed,
        [DefaultEnglishText("Delisted")]
        CommonSymbolStatusDelisted,
        [DefaultEnglishText("Force close")]
        CommonSymbolStatusForceClose,
        [DefaultEnglishText("Margin trade")]
        CommonSymbolStatusMarginTrade,
        [DefaultEnglishText("Not online")]
        CommonSymbolStatusNotOnline,
        [DefaultEnglishText("Pre-open")]
        CommonSymbolStatusPreOpen,
        [DefaultEnglishText("Pre-settlement")]
        CommonSymbolStatusPreSettlement,
        [DefaultEnglishText("Post only")]
        CommonSymbolStatusPostOnly,
        /// <summary>
        /// CommonChart and ScreenerPersonal are short labels for a hotkey group and a screener
        /// kind, declared between the status and workspace blocks.
        /// </summary>
        [DefaultEnglishText("Common chart hotkeys")]
        CommonChart,
        [DefaultEnglishText("Personal screener")]
        ScreenerPersonal,
        // Default titles of workspace tabs and their chart and order book tabs.
        [DefaultEnglishText("Workspace")]
        Workspace,
        [DefaultEnglishText("Chart")]
        Chart,
        /// <summary>
        /// Orderbook is the last member. A member added after it takes the next value without
        /// renumbering anything above.
        /// </summary>
        [DefaultEnglishText("Order book")]
        Orderbook,
    }
}
