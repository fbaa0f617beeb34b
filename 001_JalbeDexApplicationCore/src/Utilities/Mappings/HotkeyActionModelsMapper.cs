/*
 * Builds the default hotkey catalogue. One static factory per hotkey group kind returns a list of
 * HotkeyActionModel objects, and each model holds an action, its default key, modifiers and mouse
 * trigger, plus translation keys for its name, hint, category and section. Every factory goes
 * through CreateAction, which fills the model's properties and then adds any attached bindings and
 * additional actions in the order given. The caller's HotkeysGroup is written onto every model a
 * factory returns, and nothing is cached, so each call yields new instances. The same action can
 * appear in several lists with different defaults, categories or scroll directions.
 */
using System.Windows.Input;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;

namespace JalbeDex.ApplicationCore.Utilities.Mappings;

/// <summary>
/// Holds no state and every member is static, so the factories can be called in any order and as
/// often as needed. Defaults use two shapes for "no key". One is Key.None paired with a modifier or
/// mouse button, such as Shift with the scroll wheel. The other is a null key with a null mouse and
/// empty modifiers, used by many actions that only get labels here. CreateAction passes both shapes
/// to the model unchanged, so what they mean at runtime is decided where the models are read, not
/// in this class.
/// </summary>
public static class HotkeyActionModelsMapper
{
    // Вспомогательный метод для избежания дублирования кода создания модели
    private static HotkeyActionModel CreateAction(
        HotkeysGroup group,
        HotkeyAction action,
        Key? key,
        List<ModifierKeys> modifiers,
        MouseKeyType? mouse,
        TranslationKey name,
        TranslationKey hint,
        TranslationKey category,
        TranslationKey section,
        HotkeyTriggerType triggerType = HotkeyTriggerType.Single,
        bool canChange = true,
        bool canDisable = true,
        (HotkeyAction Action, HotkeyTriggerType Trigger, MouseKeyType Mouse, bool IsGlobal)[] attachedBindings = null,
        (HotkeyAction Action, MouseKeyType Mouse)[] additionalActions = null,
        MouseKeyType[] disallowedMouseKeys = null)
    {
        // The constructor takes action, group, mouse, key, modifiers, which is not the order
        // CreateAction receives them. Anyone reordering parameters here must recheck this call.
        // Initializer assignments run after the constructor, so the name, hint, category, section,
        // both flags and the trigger type replace anything the constructor set for them.
        // DisallowedMouseKeys is always a new, non-null set: a null argument gives an empty set,
        // and an array such as [LeftClick, LeftClick] collapses to one entry. Every call site
        // builds its modifiers with its own collection expression, so no two models created here
        // receive the same list instance.
        var result = new HotkeyActionModel(action, group, mouse, key, modifiers)
        {
            HotkeyActionName = name,
            HotkeyActionHint = hint,
            HotkeyCategory = category,
            HotkeySection = section,
            CanBeChanged = canChange,
            CanBeDisabled = canDisable,
            TriggerType = triggerType,
            DisallowedMouseKeys = disallowedMouseKeys == null ? new HashSet<MouseKeyType>() : new HashSet<MouseKeyType>(disallowedMouseKeys)
        };
        // Bindings are attached only after the initializer, so whatever AttachBinding reads from
        // the model, it sees the flags and trigger type set above. Each tuple is forwarded field
        // by field, in array order. A null array skips the loop, and an empty array adds nothing
        // either. For example, the CenterOrderBook entry makes exactly one call,
        // AttachBinding(ForceCenteringOrderBooks, Hold, None, true). Duplicate tuples are not
        // filtered here, so a repeated entry would reach AttachBinding twice.
        if (attachedBindings != null)
            foreach (var ab in attachedBindings)
                result.AttachBinding(ab.Action, ab.Trigger, ab.Mouse, ab.IsGlobal);
        // Additional actions are added after the attached bindings, one call per tuple in array
        // order, with no duplicate filtering; null skips the loop. Unlike attached bindings, these
        // tuples carry only an action and a mouse type, with no trigger type or global flag. In
        // this class only the IncreaseDynamicPrecision and DecreaseDynamicPrecision entries use
        // it, and each adds SyncDynamicPrecision with MouseKeyType.None.
        if (additionalActions != null)
            foreach (var ab in additionalActions)
                result.AddAdditionalAction(ab.Action, ab.Mouse);

        // The model comes back fully populated and CreateAction keeps no reference to it. The only
        // places that hold these instances are the list the calling factory builds and whatever
        // the caller does with that list.
        return result;
    }

    /// <summary>
    /// The expression-bodied member runs its list initializer on every call, so each call returns a
    /// new list of new models. Every entry except CenterOrderBook uses the General key for both
    /// category and section. CenterOrderBook is filed under the order book category and control
    /// section, uses Key.None with Shift as its chord, and attaches ForceCenteringOrderBooks as a
    /// Hold binding with the global flag set. CloseAllPositions uses Ctrl+D, while plain D is
    /// RemoveAllPositionsLocal in the common order book list. The three workspace entries reject
    /// left and right clicks through DisallowedMouseKeys.
    /// </summary>
    public static List<HotkeyActionModel> GetGlobalHotkeyModels(HotkeysGroup group) => new()
    {
        CreateAction(group, HotkeyAction.CloseAllPositions, Key.D, [ModifierKeys.Control], MouseKeyType.None,
            TranslationKey.CloseAllPositions, TranslationKey.CloseAllPositionsHint,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral),
        CreateAction(group, HotkeyAction.WatchlistSetCurrencyPairToLink, Key.Space, [], MouseKeyType.None,
            TranslationKey.WatchlistSetCurrencyPairToLink, TranslationKey.WatchlistSetCurrencyPairToLinkHint,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral),

        CreateAction(group, HotkeyAction.CenterOrderBook, Key.None, [ModifierKeys.Shift], MouseKeyType.None,
            TranslationKey.CenterOrderBookAction, TranslationKey.CenterOrderBookHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionOrderBookControl,
            attachedBindings:
            [
                (HotkeyAction.ForceCenteringOrderBooks, HotkeyTriggerType.Hold, MouseKeyType.None, true)
            ]),

        CreateAction(group, HotkeyAction.ExpandOrderBooksByLayout, Key.W, [ModifierKeys.Control, ModifierKeys.Shift],
            MouseKeyType.None,
            TranslationKey.ExpandOrderBooksByLayoutAction, TranslationKey.ExpandOrderBooksByLayoutHint,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral),
        CreateAction(group, HotkeyAction.ToggleBottomPanelVisibility, null, [], null,
            TranslationKey.ToggleBottomPanelVisibilityAction, TranslationKey.ToggleBottomPanelVisibilityHint,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral),
        CreateAction(group, HotkeyAction.ToggleTitleBarVisibility, null, [], null,
            TranslationKey.ToggleTitleBarVisibilityAction, TranslationKey.ToggleTitleBarVisibilityHint,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral),
        CreateAction(group, HotkeyAction.ToggleAllChartsTopPanelVisibility, null, [], null,
            TranslationKey.ToggleAllChartsTopPanelVisibilityAction, TranslationKey.ToggleAllChartsTopPanelVisibilityHint,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral),

        CreateAction(group, HotkeyAction.CloseHoveredWorkspace, null, [], null,
            TranslationKey.CloseHoveredWorkspaceAction, TranslationKey.CloseHoveredWorkspaceHint,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral,
            disallowedMouseKeys: [MouseKeyType.LeftClick, MouseKeyType.RightClick]),
        CreateAction(group, HotkeyAction.SwitchToNextWorkspace, null, [], null,
            TranslationKey.SwitchToNextWorkspaceAction, TranslationKey.SwitchToNextWorkspaceHint,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral,
            disallowedMouseKeys: [MouseKeyType.LeftClick, MouseKeyType.RightClick]),
        CreateAction(group, HotkeyAction.SwitchToPreviousWorkspace, null, [], null,
            TranslationKey.SwitchToPreviousWorkspaceAction, TranslationKey.SwitchToPreviousWorkspaceHint,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral,
            disallowedMouseKeys: [MouseKeyType.LeftClick, MouseKeyType.RightClick]),

        CreateAction(group, HotkeyAction.ApplyOrderBookCompressionToWorkspace, null, [], null,
            TranslationKey.ApplyOrderBookCompressionToWorkspaceAction,
            TranslationKey.ApplyOrderBookCompressionToWorkspaceHint,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral),
        CreateAction(group, HotkeyAction.IncreaseDynamicPrecisionInWorkspace, null, [], null,
            TranslationKey.IncreaseDynamicPrecisionInWorkspaceAction,
            TranslationKey.IncreaseDynamicPrecisionInWorkspaceHint,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral),
        CreateAction(group, HotkeyAction.DecreaseDynamicPrecisionInWorkspace, null, [], null,
            TranslationKey.DecreaseDynamicPrecisionInWorkspaceAction,
            TranslationKey.DecreaseDynamicPrecisionInWorkspaceHint,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral)
    };

    /// <summary>
    /// Most defaults here are single keys without modifiers, and modifiers split related actions.
    /// RemoveAllLimitsLocal is on Ctrl+F and RemoveAllLimitsLocalWithoutStops is on plain F. Alt+A
    /// and Alt+S are BuyMarketOrder and SellMarketOrder, next to plain A and S for the in-spread
    /// limit orders. D1 to D5 map to TradingQuantity1 through TradingQuantity5. TrailingRuler
    /// attaches a Hold binding for its own action with the global flag, so one action carries both
    /// a single-trigger default and a hold variant. ToggleFullScreenMode, ToggleSymbolSearch and
    /// SetOfAggregatedExchanges also appear in the common chart list with the same chords.
    /// </summary>
    public static List<HotkeyActionModel> GetCommonOrderBookHotkeyModels(HotkeysGroup group) => new()
    {
        CreateAction(group, HotkeyAction.TrailingRuler, Key.G, [], MouseKeyType.None,
            TranslationKey.TrailingRulerAction, TranslationKey.TrailingRulerActionHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionOrderBookControl,
            attachedBindings:
            [
                (HotkeyAction.TrailingRuler, HotkeyTriggerType.Hold, MouseKeyType.None, true)
            ]),
        CreateAction(group, HotkeyAction.RemoveAllPositionsLocal, Key.D, [], MouseKeyType.None,
            TranslationKey.RemoveAllPositionsLocalAction, TranslationKey.RemoveAllPositionsLocalHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionTrading),
        CreateAction(group, HotkeyAction.RemoveAllLimitsLocal, Key.F, [ModifierKeys.Control], MouseKeyType.None,
            TranslationKey.RemoveAllLimitsLocalAction, TranslationKey.RemoveAllLimitsLocalHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionTrading),
        CreateAction(group, HotkeyAction.RemoveAllLimitsLocalWithoutStops, Key.F, [], MouseKeyType.None,
            TranslationKey.RemoveAllLimitsLocalWithoutStopsAction, TranslationKey.RemoveAllLimitsLocalWithoutStopsActionHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionTrading),
        CreateAction(group, HotkeyAction.PlaceLimitOrderInSpreadBuy, Key.A, [], MouseKeyType.None,
            TranslationKey.PlaceLimitOrderInSpreadBuyAction, TranslationKey.PlaceLimitOrderInSpreadBuyHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionLimitOrders),
        CreateAction(group, HotkeyAction.PlaceLimitOrderInSpreadSell, Key.S, [], MouseKeyType.None,
            TranslationKey.PlaceLimitOrderInSpreadSellAction, TranslationKey.PlaceLimitOrderInSpreadSellHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionLimitOrders),
        CreateAction(group, HotkeyAction.PlaceLimitOrderBestPriceBuy, null, [], null,
            TranslationKey.PlaceLimitOrderBestPriceBuyAction, TranslationKey.PlaceLimitOrderBestPriceBuyHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionLimitOrders),
        CreateAction(group, HotkeyAction.PlaceLimitOrderBestPriceSell, null, [], null,
            TranslationKey.PlaceLimitOrderBestPriceSellAction, TranslationKey.PlaceLimitOrderBestPriceSellHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionLimitOrders),
        CreateAction(group, HotkeyAction.PlaceBreakEvenStopOrder, Key.K, [], MouseKeyType.None,
            TranslationKey.PlaceBreakEvenStopOrder, TranslationKey.PlaceBreakEvenStopOrderHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),

        CreateAction(group, HotkeyAction.BuyMarketOrder, Key.A, [ModifierKeys.Alt], MouseKeyType.None,
            TranslationKey.BuyMarketOrderAction, TranslationKey.BuyMarketOrderHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionMarketOrders),
        CreateAction(group, HotkeyAction.SellMarketOrder, Key.S, [ModifierKeys.Alt], MouseKeyType.None,
            TranslationKey.SellMarketOrderAction, TranslationKey.SellMarketOrderHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionMarketOrders),
        CreateAction(group, HotkeyAction.BuyMarketOrderAllExchanges, null, [], null,
            TranslationKey.BuyMarketOrderAllExchangesAction, TranslationKey.BuyMarketOrderAllExchangesHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionMarketOrders),
        CreateAction(group, HotkeyAction.SellMarketOrderAllExchanges, null, [], null,
            TranslationKey.SellMarketOrderAllExchangesAction, TranslationKey.SellMarketOrderAllExchangesHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionMarketOrders),

        CreateAction(group, HotkeyAction.ReversePosition, Key.R, [], MouseKeyType.None,
            TranslationKey.ReversePositionAction, TranslationKey.ReversePositionHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionTrading),

        CreateAction(group, HotkeyAction.RemoveAllLevels, Key.O, [], MouseKeyType.None,
            TranslationKey.RemoveAllLevelsAction, TranslationKey.RemoveAllLevelsHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionLevels),

        CreateAction(group, HotkeyAction.TradingQuantity1, Key.D1, [], MouseKeyType.None,
            TranslationKey.TradingQuantity1Action, TranslationKey.TradingQuantity1Hint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionTrading),
        CreateAction(group, HotkeyAction.TradingQuantity2, Key.D2, [], MouseKeyType.None,
            TranslationKey.TradingQuantity2Action, TranslationKey.TradingQuantity2Hint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionTrading),
        CreateAction(group, HotkeyAction.TradingQuantity3, Key.D3, [], MouseKeyType.None,
            TranslationKey.TradingQuantity3Action, TranslationKey.TradingQuantity3Hint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionTrading),
        CreateAction(group, HotkeyAction.TradingQuantity4, Key.D4, [], MouseKeyType.None,
            TranslationKey.TradingQuantity4Action, TranslationKey.TradingQuantity4Hint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionTrading),
        CreateAction(group, HotkeyAction.TradingQuantity5, Key.D5, [], MouseKeyType.None,
            TranslationKey.TradingQuantity5Action, TranslationKey.TradingQuantity5Hint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionTrading),
        CreateAction(group, HotkeyAction.ToggleTradingUnit, Key.F2, [], MouseKeyType.None,
            TranslationKey.ToggleTradingUnitAction, TranslationKey.ToggleTradingUnitHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionTrading),

        CreateAction(group, HotkeyAction.ToggleFullScreenMode, Key.OemTilde, [], MouseKeyType.None,
            TranslationKey.ToggleFullScreenModeAction, TranslationKey.ToggleFullScreenModeHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionOrderBookControl),
        CreateAction(group, HotkeyAction.ToggleSymbolSearch, Key.W, [], MouseKeyType.None,
            TranslationKey.ToggleSymbolSearchAction, TranslationKey.ToggleSymbolSearchHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionOrderBookControl,
            disallowedMouseKeys: [MouseKeyType.LeftClick, MouseKeyType.RightClick, MouseKeyType.MiddleClick]),
        CreateAction(group, HotkeyAction.SetOfAggregatedExchanges, Key.E, [ModifierKeys.Control, ModifierKeys.Alt],
            MouseKeyType.None,
            TranslationKey.SetOfAggregatedExchanges, TranslationKey.SetOfAggregatedExchangesHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionOrderBookControl),

        CreateAction(group, HotkeyAction.ToggleAutoCascadeOrders, null, [], null,
            TranslationKey.ToggleAutoCascadeOrdersAction, TranslationKey.ToggleAutoCascadeOrdersHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionTrading),
        CreateAction(group, HotkeyAction.ToggleAutoTakeProfit, null, [], null,
            TranslationKey.ToggleAutoTakeProfitAction, TranslationKey.ToggleAutoTakeProfitHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),
        CreateAction(group, HotkeyAction.ToggleAutoStopLoss, null, [], null,
            TranslationKey.ToggleAutoStopLossAction, TranslationKey.ToggleAutoStopLossHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders)
    };

    /// <summary>
    /// Most entries pair a key with a mouse trigger, and many pairs share a key that only the mouse
    /// part tells apart. V with left click is BuyByPositionQuantity and V with right click is
    /// SellByPositionQuantity, and Y, T, L and Z split the same way. Q, H, J and P pair scroll up
    /// with the increase action and scroll down with the decrease action. N with left click is
    /// split by modifier instead: plain for PlaceTrailingStopOrder, Ctrl for the current-price
    /// variant. Both dynamic precision entries attach a non-global ResetDynamicPrecision on
    /// DoubleTap. Plain left, right and middle clicks are Buy, Sell and RemoveHoveredLimit.
    /// </summary>
    public static List<HotkeyActionModel> GetOrderBookHotkeyModels(HotkeysGroup group) => new()
    {
        CreateAction(group, HotkeyAction.IncreasePrecision, Key.None, [ModifierKeys.Shift],
            MouseKeyType.ScrollUp,
            TranslationKey.IncreasePrecisionAction, TranslationKey.IncreasePrecisionHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionOrderBookSettings),
        CreateAction(group, HotkeyAction.DecreasePrecision, Key.None, [ModifierKeys.Shift],
            MouseKeyType.ScrollDown,
            TranslationKey.DecreasePrecisionAction, TranslationKey.DecreasePrecisionHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionOrderBookSettings),
        CreateAction(group, HotkeyAction.IncreaseDynamicPrecision, Key.Q, [], MouseKeyType.ScrollUp,
            TranslationKey.IncreaseDynamicPrecisionAction, TranslationKey.IncreaseDynamicPrecisionHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionLimitOrders,
            attachedBindings:
            [
                (HotkeyAction.ResetDynamicPrecision, HotkeyTriggerType.DoubleTap, MouseKeyType.None, false)
            ],
            additionalActions:
            [
                (HotkeyAction.SyncDynamicPrecision, MouseKeyType.None)
            ]),
        CreateAction(group, HotkeyAction.DecreaseDynamicPrecision, Key.Q, [], MouseKeyType.ScrollDown,
            TranslationKey.DecreaseDynamicPrecisionAction, TranslationKey.DecreaseDynamicPrecisionHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionLimitOrders,
            attachedBindings:
            [
                (HotkeyAction.ResetDynamicPrecision, HotkeyTriggerType.DoubleTap, MouseKeyType.None, false)
            ],
            additionalActions:
            [
                (HotkeyAction.SyncDynamicPrecision, MouseKeyType.None)
            ]),
        CreateAction(group, HotkeyAction.IncreaseBaseValueModifier, Key.H, [],
            MouseKeyType.ScrollUp,
            TranslationKey.IncreaseBaseValueModifierAction, TranslationKey.IncreaseBaseValueModifierHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionOrderBookSettings),
        CreateAction(group, HotkeyAction.DecreaseBaseValueModifier, Key.H, [],
            MouseKeyType.ScrollDown,
            TranslationKey.DecreaseBaseValueModifierAction, TranslationKey.DecreaseBaseValueModifierHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionOrderBookSettings),
        CreateAction(group, HotkeyAction.IncreaseBaseValue, Key.J, [], MouseKeyType.ScrollUp,
            TranslationKey.IncreaseBaseValueAction, TranslationKey.IncreaseBaseValueHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionOrderBookSettings),
        CreateAction(group, HotkeyAction.DecreaseBaseValue, Key.J, [], MouseKeyType.ScrollDown,
            TranslationKey.DecreaseBaseValueAction, TranslationKey.DecreaseBaseValueHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionOrderBookSettings),

        CreateAction(group, HotkeyAction.Buy, Key.None, [], MouseKeyType.LeftClick, TranslationKey.BuyAction,
            TranslationKey.BuyHint, TranslationKey.HotkeysCategoryOrderBook,
            TranslationKey.HotkeysSectionLimitOrders),
        CreateAction(group, HotkeyAction.Sell, Key.None, [], MouseKeyType.RightClick, TranslationKey.SellAction,
            TranslationKey.SellHint, TranslationKey.HotkeysCategoryOrderBook,
            TranslationKey.HotkeysSectionLimitOrders),
        CreateAction(group, HotkeyAction.BuyByPositionQuantity, Key.V, [], MouseKeyType.LeftClick,
            TranslationKey.BuyByPositionQuantityAction, TranslationKey.BuyByPositionQuantityHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionLimitOrders),
        CreateAction(group, HotkeyAction.SellByPositionQuantity, Key.V, [], MouseKeyType.RightClick,
            TranslationKey.SellByPositionQuantityAction, TranslationKey.SellByPositionQuantityHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionLimitOrders),
        CreateAction(group, HotkeyAction.CascadeOrders, Key.B, [], MouseKeyType.LeftClick,
            TranslationKey.CascadeOrdersAction, TranslationKey.CascadeOrdersHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionLimitOrders),

        CreateAction(group, HotkeyAction.CascadeBuyStopMarketOrders, null, [], null,
            TranslationKey.CascadeBuyStopMarketOrdersAction, TranslationKey.CascadeBuyStopMarketOrdersHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),
        CreateAction(group, HotkeyAction.CascadeSellStopMarketOrders, null, [], null,
            TranslationKey.CascadeSellStopMarketOrdersAction, TranslationKey.CascadeSellStopMarketOrdersHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),

        CreateAction(group, HotkeyAction.SetStopLossTakeProfit, Key.C, [], MouseKeyType.LeftClick,
            TranslationKey.SetStopLossTakeProfitAction, TranslationKey.SetStopLossTakeProfitHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),
        CreateAction(group, HotkeyAction.RemoveHoveredLimit, Key.None, [], MouseKeyType.MiddleClick,
            TranslationKey.RemoveHoveredLimitAction, TranslationKey.RemoveHoveredLimitHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionLimitOrders),

        CreateAction(group, HotkeyAction.PlaceBuyStopMarketOrder, Key.Y, [], MouseKeyType.LeftClick,
            TranslationKey.PlaceBuyStopMarketOrdersAction, TranslationKey.PlaceBuyStopMarketOrdersHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),
        CreateAction(group, HotkeyAction.PlaceSellStopMarketOrder, Key.Y, [], MouseKeyType.RightClick,
            TranslationKey.PlaceSellStopMarketOrdersAction, TranslationKey.PlaceSellStopMarketOrdersHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),
        CreateAction(group, HotkeyAction.PlaceBuyStopLimitOrder, Key.T, [], MouseKeyType.LeftClick,
            TranslationKey.PlaceBuyStopLimitOrdersAction, TranslationKey.PlaceBuyStopLimitOrdersHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),
        CreateAction(group, HotkeyAction.PlaceSellStopLimitOrder, Key.T, [], MouseKeyType.RightClick,
            TranslationKey.PlaceSellStopLimitOrdersAction, TranslationKey.PlaceSellStopLimitOrdersHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),
        CreateAction(group, HotkeyAction.PlaceTrailingStopOrder, Key.N, [], MouseKeyType.LeftClick,
            TranslationKey.PlaceTrailingStopOrder, TranslationKey.PlaceTrailingStopOrderHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),
        CreateAction(group, HotkeyAction.PlaceTrailingStopOrderAtCurrentPrice, Key.N, [ModifierKeys.Control],
            MouseKeyType.LeftClick,
            TranslationKey.PlaceTrailingStopOrderAtCurrentPrice, TranslationKey.PlaceTrailingStopOrderAtCurrentPriceHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),
        CreateAction(group, HotkeyAction.IncreaseTrailingStopCallbackRate, Key.P, [], MouseKeyType.ScrollUp,
            TranslationKey.IncreaseTrailingStopCallbackRateAction, TranslationKey.IncreaseTrailingStopCallbackRateHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),
        CreateAction(group, HotkeyAction.DecreaseTrailingStopCallbackRate, Key.P, [], MouseKeyType.ScrollDown,
            TranslationKey.DecreaseTrailingStopCallbackRateAction, TranslationKey.DecreaseTrailingStopCallbackRateHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),

        CreateAction(group, HotkeyAction.IncreaseAutoTakeProfitRange, null, [], null,
            TranslationKey.IncreaseAutoTakeProfitRangeAction, TranslationKey.IncreaseAutoTakeProfitRangeHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),
        CreateAction(group, HotkeyAction.DecreaseAutoTakeProfitRange, null, [], null,
            TranslationKey.DecreaseAutoTakeProfitRangeAction, TranslationKey.DecreaseAutoTakeProfitRangeHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),
        CreateAction(group, HotkeyAction.IncreaseAutoStopLossRange, null, [], null,
            TranslationKey.IncreaseAutoStopLossRangeAction, TranslationKey.IncreaseAutoStopLossRangeHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),
        CreateAction(group, HotkeyAction.DecreaseAutoStopLossRange, null, [], null,
            TranslationKey.DecreaseAutoStopLossRangeAction, TranslationKey.DecreaseAutoStopLossRangeHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),

        CreateAction(group, HotkeyAction.SetLevel, Key.L, [], MouseKeyType.LeftClick, TranslationKey.SetLevelAction,
            TranslationKey.SetLevelHint, TranslationKey.HotkeysCategoryOrderBook,
            TranslationKey.HotkeysSectionLevels),
        CreateAction(group, HotkeyAction.SetSignalLevel, Key.L, [], MouseKeyType.RightClick,
            TranslationKey.SetSignalLevelAction, TranslationKey.SetSignalLevelHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionLevels),
        CreateAction(group, HotkeyAction.SetHorizontalRay, Key.I, [], MouseKeyType.LeftClick,
            TranslationKey.SetHorizontalRayAction, TranslationKey.SetHorizontalRayHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionLevels),
        CreateAction(group, HotkeyAction.DensityStopMarketBuy, Key.Z, [], MouseKeyType.LeftClick,
            TranslationKey.DensityStopMarketBuyAction, TranslationKey.DensityStopMarketBuyHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),
        CreateAction(group, HotkeyAction.DensityStopMarketSell, Key.Z, [], MouseKeyType.RightClick,
            TranslationKey.DensityStopMarketSellAction, TranslationKey.DensityStopMarketSellHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionStopOrders),
        CreateAction(group, HotkeyAction.DensitySignal, Key.X, [], MouseKeyType.LeftClick,
            TranslationKey.DensityNotifyAction, TranslationKey.DensityNotifyHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionLevels)
    };

    /// <summary>
    /// Two entries, both with Key.None and Shift plus a scroll direction: scroll up is
    /// IncreaseClusterInterval and scroll down is DecreaseClusterInterval. They reuse the order
    /// book category with the trading ticks section. The same Shift-and-scroll chords are used for
    /// IncreasePrecision and DecreasePrecision in the order book list.
    /// </summary>
    public static List<HotkeyActionModel> GetTicksClusterHotkeyModels(HotkeysGroup group) => new()
    {
        CreateAction(group, HotkeyAction.IncreaseClusterInterval, Key.None, [ModifierKeys.Shift],
            MouseKeyType.ScrollUp,
            TranslationKey.IncreaseClusterIntervalAction, TranslationKey.IncreaseClusterIntervalHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionTradingTicks),
        CreateAction(group, HotkeyAction.DecreaseClusterInterval, Key.None, [ModifierKeys.Shift],
            MouseKeyType.ScrollDown,
            TranslationKey.DecreaseClusterIntervalAction, TranslationKey.DecreaseClusterIntervalHint,
            TranslationKey.HotkeysCategoryOrderBook, TranslationKey.HotkeysSectionTradingTicks)
    };
    /// <summary>
    /// Returns a new, empty list on every call, so this factory gives the trade ticks group no
    /// default hotkeys. Callers get zero entries rather than null and can iterate the result
    /// without a check.
    /// </summary>
    public static List<HotkeyActionModel> GetTradeTicksHotkeyModels(HotkeysGroup group) => new();

    /// <summary>
    /// Repeats three entries of the common order book list with the same chords: OemTilde for
    /// ToggleFullScreenMode, W for ToggleSymbolSearch with all three clicks disallowed, and
    /// Ctrl+Alt+E for SetOfAggregatedExchanges. Here they are filed under the chart category and
    /// chart control section instead. Because each factory call builds its own models, the order
    /// book copies and the chart copies are separate objects.
    /// </summary>
    public static List<HotkeyActionModel> GetCommonChartHotkeyModels(HotkeysGroup group) => new()
    {
        CreateAction(group, HotkeyAction.ToggleFullScreenMode, Key.OemTilde, [], MouseKeyType.None,
            TranslationKey.ToggleFullScreenModeAction, TranslationKey.ToggleFullScreenModeHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionChartControl),
        CreateAction(group, HotkeyAction.ToggleSymbolSearch, Key.W, [], MouseKeyType.None,
            TranslationKey.ToggleSymbolSearchAction, TranslationKey.ToggleSymbolSearchHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionChartControl,
            disallowedMouseKeys: [MouseKeyType.LeftClick, MouseKeyType.RightClick, MouseKeyType.MiddleClick]),
        CreateAction(group, HotkeyAction.SetOfAggregatedExchanges, Key.E, [ModifierKeys.Control, ModifierKeys.Alt],
            MouseKeyType.None,
            TranslationKey.SetOfAggregatedExchanges, TranslationKey.SetOfAggregatedExchangesHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionChartControl)
    };

    /// <summary>
    /// Keyboard-only defaults make up most of this list. Q and E are DecreaseTimeframe and
    /// IncreaseTimeframe, and Escape, Ctrl+Z, Ctrl+Y and Delete handle drawings. Plain V and B hide
    /// order markers and position history, while Ctrl+V and Ctrl+B clear them. DrawRuler is the
    /// only CreateAction call that sets triggerType, to Hold on middle click with Key.None.
    /// ToggleMagnet is Ctrl alone with Key.None. The heatmap multiplier pair on A maps scroll down
    /// to increase and scroll up to decrease. ToggleChartTopPanelVisibility passes a null key with
    /// MouseKeyType.None rather than a null mouse.
    /// </summary>
    public static List<HotkeyActionModel> GetChartHotkeyModels(HotkeysGroup group) => new()
    {
        CreateAction(group, HotkeyAction.DecreaseTimeframe, Key.Q, [], MouseKeyType.None,
            TranslationKey.DecreaseTimeframe, TranslationKey.DecreaseTimeframeHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionChartControl),
        CreateAction(group, HotkeyAction.IncreaseTimeframe, Key.E, [], MouseKeyType.None,
            TranslationKey.IncreaseTimeframe, TranslationKey.IncreaseTimeframeHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionChartControl),
        CreateAction(group, HotkeyAction.CancelDrawing, Key.Escape, [], MouseKeyType.None,
            TranslationKey.CancelDrawingAction, TranslationKey.CancelDrawingHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionDrawings),
        CreateAction(group, HotkeyAction.UndoDrawingAction, Key.Z, [ModifierKeys.Control], MouseKeyType.None,
            TranslationKey.UndoDrawingAction, TranslationKey.UndoDrawingHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionDrawings),
        CreateAction(group, HotkeyAction.RedoDrawingAction, Key.Y, [ModifierKeys.Control], MouseKeyType.None,
            TranslationKey.RedoDrawingAction, TranslationKey.RedoDrawingHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionDrawings),
        CreateAction(group, HotkeyAction.DeleteDrawing, Key.Delete, [], MouseKeyType.None,
            TranslationKey.DeleteDrawingAction, TranslationKey.DeleteDrawingHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionDrawings),
        CreateAction(group, HotkeyAction.ClearChartPlottables, Key.C, [], MouseKeyType.None,
            TranslationKey.ClearChartPlottables, TranslationKey.ClearChartPlottablesHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionDrawings),

        CreateAction(group, HotkeyAction.HideOrderMarkers, Key.V, [], MouseKeyType.None,
            TranslationKey.HideOrderMarkers, TranslationKey.HideOrderMarkersHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionOrdersAndPositions),
        CreateAction(group, HotkeyAction.HidePositionsHistory, Key.B, [], MouseKeyType.None,
            TranslationKey.HidePositionsHistory, TranslationKey.HidePositionsHistoryHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionOrdersAndPositions),
        CreateAction(group, HotkeyAction.ClearOrderMarkers, Key.V, [ModifierKeys.Control], MouseKeyType.None,
            TranslationKey.ClearOrderMarkers, TranslationKey.ClearOrderMarkersHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionOrdersAndPositions),
        CreateAction(group, HotkeyAction.ClearPositionsHistory, Key.B, [ModifierKeys.Control], MouseKeyType.None,
            TranslationKey.ClearPositionsHistory, TranslationKey.ClearPositionsHistoryHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionOrdersAndPositions),
        CreateAction(group, HotkeyAction.SetScreenerLevelsVisibility, Key.X, [], MouseKeyType.None,
            TranslationKey.SetScreenerLevelsVisibility, TranslationKey.SetScreenerLevelsVisibilityHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionScreenerSync),

        CreateAction(group, HotkeyAction.HideLocalIndicator, Key.H, [], MouseKeyType.None,
            TranslationKey.HideLocalIndicator, TranslationKey.HideLocalIndicatorHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionIndicators),
        CreateAction(group, HotkeyAction.HideLocalVolumes, Key.V, [ModifierKeys.Shift], MouseKeyType.None,
            TranslationKey.HideLocalVolumes, TranslationKey.HideLocalVolumesHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionIndicators),

        CreateAction(group, HotkeyAction.ToggleMagnet, Key.None, [ModifierKeys.Control], MouseKeyType.None,
            TranslationKey.ToggleMagnet, TranslationKey.EnableMagnet,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionDrawings),
        CreateAction(group, HotkeyAction.DrawTrendLine, Key.T, [], MouseKeyType.None,
            TranslationKey.DrawTrendLine, TranslationKey.DrawTrendLineHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionDrawings),
        CreateAction(group, HotkeyAction.DrawRuler, Key.None, [], MouseKeyType.MiddleClick,
            TranslationKey.DrawRulerAction, TranslationKey.DrawRulerHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionDrawings,
            triggerType: HotkeyTriggerType.Hold),
        CreateAction(group, HotkeyAction.DrawRay, Key.R, [], MouseKeyType.LeftClick,
            TranslationKey.DrawRay, TranslationKey.DrawRayHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionDrawings),
        CreateAction(group, HotkeyAction.DrawRectangle, Key.G, [], MouseKeyType.None,
            TranslationKey.DrawRectangle, TranslationKey.DrawRectangleHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionDrawings),
        CreateAction(group, HotkeyAction.DrawLevel, Key.L, [], MouseKeyType.LeftClick,
            TranslationKey.DrawLevel, TranslationKey.DrawLevelHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionDrawings),
        CreateAction(group, HotkeyAction.DrawSignalLevel, Key.S, [], MouseKeyType.LeftClick,
            TranslationKey.DrawSignalLevel, TranslationKey.DrawSignalLevelHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionDrawings),
        CreateAction(group, HotkeyAction.DrawTrendRay, Key.Y, [], MouseKeyType.None,
            TranslationKey.DrawTrendRay, TranslationKey.DrawTrendRayHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionDrawings),

        CreateAction(group, HotkeyAction.IncreaseHeatmapBaseValueMultiplier, Key.A, [],
            MouseKeyType.ScrollDown,
            TranslationKey.IncreaseHeatmapBaseValueMultiplierAction, TranslationKey.IncreaseHeatmapBaseValueMultiplierHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionIndicators),
        CreateAction(group, HotkeyAction.DecreaseHeatmapBaseValueMultiplier, Key.A, [],
            MouseKeyType.ScrollUp,
            TranslationKey.DecreaseHeatmapBaseValueMultiplierAction, TranslationKey.DecreaseHeatmapBaseValueMultiplierHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionIndicators),
        CreateAction(group, HotkeyAction.ToggleChartTopPanelVisibility, null, [], MouseKeyType.None,
            TranslationKey.ToggleChartTopPanelVisibilityAction, TranslationKey.ToggleChartTopPanelVisibilityHint,
            TranslationKey.HotkeysCategoryCharts, TranslationKey.HotkeysSectionChartControl)
    };

    /// <summary>
    /// Reuses the IncreasePrecision and DecreasePrecision actions and their names, but with
    /// screener hints and the opposite scroll directions from the order book list. Here Shift with
    /// scroll down is increase and Shift with scroll up is decrease. Both entries use the General
    /// key for category and section.
    /// </summary>
    public static List<HotkeyActionModel> GetScreenerHotkeyModels(HotkeysGroup group) => new()
    {
        CreateAction(group, HotkeyAction.IncreasePrecision, Key.None, [ModifierKeys.Shift], MouseKeyType.ScrollDown,
            TranslationKey.IncreasePrecisionAction, TranslationKey.IncreaseScreenerPrecisionHint,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral),
        CreateAction(group, HotkeyAction.DecreasePrecision, Key.None, [ModifierKeys.Shift], MouseKeyType.ScrollUp,
            TranslationKey.DecreasePrecisionAction, TranslationKey.DecreaseScreenerPrecisionHint,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral)
    };

    /// <summary>
    /// The first two entries are the only ones in this class built with canChange and canDisable
    /// both false, and they pass TranslationKey.None for name and hint. They bind right click to
    /// ShowContextMenu and left click to WatchlistSetCurrencyPairToLinkWithMouse, both with
    /// Key.None. ToggleSymbolSearch appears again on W with a watchlist name. Unlike the order book
    /// and chart versions, it sets no disallowed mouse keys, so its set stays empty. The global
    /// list holds the related WatchlistSetCurrencyPairToLink on Space.
    /// </summary>
    public static List<HotkeyActionModel> GetWatchlistHotkeyModels(HotkeysGroup group) => new()
    {
        CreateAction(group, HotkeyAction.ShowContextMenu, Key.None, [], MouseKeyType.RightClick,
            TranslationKey.None, TranslationKey.None,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral, canChange: false,
            canDisable: false),
        CreateAction(group, HotkeyAction.WatchlistSetCurrencyPairToLinkWithMouse, Key.None, [], MouseKeyType.LeftClick,
            TranslationKey.None, TranslationKey.None,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral, canChange: false,
            canDisable: false),
        CreateAction(group, HotkeyAction.ToggleSymbolSearch, Key.W, [], MouseKeyType.None,
            TranslationKey.WatchlistToggleSymbolSearchAction, TranslationKey.ToggleSymbolSearchHint,
            TranslationKey.HotkeysCategoryGeneral, TranslationKey.HotkeysCategoryGeneral)
    };
}
