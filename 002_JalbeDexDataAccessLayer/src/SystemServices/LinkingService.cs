/*
 * Keeps groups of linkable components on a shared instrument, with one group per LinkType value.
 * The constructor creates, for every enum value, one LinkedModel, one lock and one empty member
 * list. SubscribeToUpdates puts a linkable into a group, fills an empty group model from the
 * linkable's currency pair, and pushes the model back to the linkable. Unsubscribe removes it and
 * resets the group once the group is empty. ChangeLinkedModel and ChangeAutoLinkedModel write a
 * new pair into a group model, and UpdateInstrumentChangeForGroup then syncs every member whose
 * pair differs; each of these runs its work through Executor.AvoidMainThread.
 */
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using System.Collections.ObjectModel;

namespace JalbeDex.DataAccessLayer.SystemServices
{
    public class LinkingService
    {
        readonly ExchangeInfoService _exchangeInfoService;
        private readonly Lock[] _linkLocks;

        public ObservableCollection<LinkedModel> LinkedModels => _linkedModels;

        /// <summary>
        /// Indexes the lock array by the enum's integer value, so LinkType values must run from 0
        /// to count-1 with no gaps for every type to get its own lock.
        /// </summary>
        private Lock GetLock(LinkType type) => _linkLocks[(int)type];

        /// <summary>
        /// Reverse map from each subscribed linkable to its single group, guarded by
        /// _instrumentLock rather than the per-type locks.
        /// </summary>
        private readonly Dictionary<ILinkable, LinkType> _linkableToType = new();
        /// <summary>
        /// Members of each group, guarded by that type's lock; a list exists for every LinkType
        /// from construction and may be empty.
        /// </summary>
        private readonly Dictionary<LinkType, List<ILinkable>> _typeToLinkables = new();
        /// <summary>
        /// Filled once in the constructor and never changed afterwards, so indexing it with any
        /// defined LinkType cannot miss.
        /// </summary>
        private readonly Dictionary<LinkType, LinkedModel> _linkedModelDictionary = new();
        private readonly ObservableCollection<LinkedModel> _linkedModels = new();
        /// <summary>
        /// Methods here release this lock before they take a per-type lock, so neither Unsubscribe
        /// nor SubscribeToUpdates holds both at once.
        /// </summary>
        private readonly Lock _instrumentLock = new();

        public LinkingService(ExchangeInfoService exchangeInfoService)
        {
            _exchangeInfoService = exchangeInfoService;

            var types = Enum.GetValues<LinkType>();
            _linkLocks = new Lock[types.Length];

            for (int i = 0; i < _linkLocks.Length; i++)
            {
                _linkLocks[i] = new Lock();
            }

            foreach (LinkType linkType in Enum.GetValues<LinkType>())
            {
                var linkedModel = new LinkedModel(linkType);
                _linkedModelDictionary.Add(linkType, linkedModel);
                LinkedModels.Add(linkedModel);

                _typeToLinkables[linkType] = new List<ILinkable>();
            }
        }

        /// <summary>
        /// A slot can take a new instrument set only if it is a numbered group (not None or
        /// LinkAuto), has no exchange yet and has no members.
        /// </summary>
        public static bool IsLinkSlotOpenForNewInstrumentSet(LinkedModel lm)
            => lm.ExchangeType is null && lm.LinkType is not (LinkType.None or LinkType.LinkAuto) && !lm.Taken;

        /// <summary>
        /// Returns the given model unchanged unless it is null or None; in that case it picks one
        /// of the open slots and returns null if no slot is open.
        /// </summary>
        public LinkedModel GetAvailableLinkedModel(LinkedModel? linkedModel = null)
        {
            // If no linkedModel, find the next available one.
            if (linkedModel is null || linkedModel.LinkType == LinkType.None)
            {
                // If there are taken slots, return the first available one that is unassigned.
                var availableSlot = LinkedModels
                    .Where(IsLinkSlotOpenForNewInstrumentSet)
                    .Select(lm => lm.LinkType)
                    .ToHashSet()
                    .FirstOrDefault(LinkType.None);

                // An available slot was found.
                if (availableSlot != LinkType.None)
                {
                    linkedModel = LinkedModels.FirstOrDefault(lm => lm.LinkType == availableSlot);
                    if (linkedModel is null)
                        return null;
                }
                else // No available slots exist.
                {
                    return null;
                }
            }

            return linkedModel;
        }

        public async Task Unsubscribe(ILinkable linkable)
        {
            await Executor.AvoidMainThread(() =>
            {
                LinkType oldLinkType;
                using (_instrumentLock.EnterScope())
                {
                    // Removing under the lock means that when two Unsubscribe calls race for the
                    // same linkable, only one gets the old type; the other returns.
                    if (!_linkableToType.Remove(linkable, out oldLinkType))
                        return Task.CompletedTask;
                }

                var oldLinkedModel = _linkedModelDictionary[oldLinkType];

                using (GetLock(oldLinkType).EnterScope())
                {
                    if (_typeToLinkables.TryGetValue(oldLinkType, out var linkables))
                    {
                        // The group is freed only when its last member leaves. With two members,
                        // the first removal leaves the instrument in place, and the second clears
                        // Taken, ExchangeType and the symbol, so the slot is open again.
                        if (linkables.Remove(linkable) && linkables.Count == 0)
                        {
                            oldLinkedModel.Taken = false;
                            ResetLinkedModel(_linkedModelDictionary[oldLinkType]);
                        }
                    }
                }

                ((IOneWayLinkable)linkable).LinkedModel = null;

                return Task.CompletedTask;
            });
        }

        public async Task SubscribeToUpdates(ILinkable linkable, LinkType linkType)
        {
            if (linkType == LinkType.None)
                return;

            await Executor.AvoidMainThread(async () =>
            {
                bool hasDifferentLinkType;

                using (_instrumentLock.EnterScope())
                {
                    // True only when the linkable is already registered under another type;
                    // subscribing again to the same type keeps the current entry.
                    hasDifferentLinkType = _linkableToType.TryGetValue(linkable, out var existingLinkType) &&
                                           existingLinkType != linkType;
                }

                // Moving a linkable from one group to another first takes it out of the old group,
                // which resets that group if the linkable was its only member.
                if (hasDifferentLinkType)
                    await Unsubscribe(linkable);

                var currencyPair = linkable.SelectedCurrencyPair;
                var newLinkedModel = _linkedModelDictionary[linkType];

                using (GetLock(linkType).EnterScope())
                {
                    // Get the linkables list.
                    var linkables = _typeToLinkables[linkType];

                    // An empty group takes the joining linkable's pair. A group that is already
                    // set keeps its instrument, and the linkable is synced to it below.
                    if (newLinkedModel.DisplaySymbol is null || newLinkedModel.ExchangeType is null)
                    {
                        SetInitialLinkedModelValues(newLinkedModel, currencyPair);

                        if (newLinkedModel.DisplaySymbol is not null)
                        {
                            // Existing members are synced only when seeding set both values; a
                            // defaults pair leaves the model empty and nothing is pushed.
                            if (newLinkedModel.ExchangeType is not null && linkables.Count != 0)
                                UpdateInstrumentChangeForGroup(newLinkedModel);
                        }
                    }

                    // Prevents duplicate entries when the same linkable subscribes to its current
                    // type again.
                    if (!linkables.Contains(linkable))
                    {
                        linkables.Add(linkable);
                    }

                    newLinkedModel.Taken = true;
                }

                using (_instrumentLock.EnterScope())
                {
                    _linkableToType[linkable] = linkType;
                }

                ((IOneWayLinkable)linkable).LinkedModel = newLinkedModel;
                // The model is assigned first and then synced, so the linkable adopts the group's
                // pair even when the group already had a different one.
                linkable.SyncLinkedModel(newLinkedModel);
            });
        }

        private static void SetInitialLinkedModelValues(LinkedModel linkedModel, CurrencyPair currencyPair)
        {
            // The shared defaults pair counts as no selection, so the model keeps its earlier
            // values instead of being overwritten.
            if (currencyPair == CurrencyPairDefaults.Instance)
                return;

            linkedModel.ExchangeType = currencyPair.ExchangeType;
            linkedModel.SetDisplaySymbol(currencyPair.GetLinkingSymbol());
        }

        private static void ResetLinkedModel(LinkedModel linkedModel)
        {
            linkedModel.ExchangeType = null;
            linkedModel.SetDisplaySymbol(null);
        }

        public void ChangeLinkedModel(ILinkable linkable)
        {
            // A linkable with no model gives None, which makes the overload below return without
            // doing anything.
            var linkType = ((IOneWayLinkable)linkable).LinkedModel?.LinkType ?? LinkType.None;
            var currencyPair = linkable.SelectedCurrencyPair;

            ChangeLinkedModel(linkType, currencyPair);
        }

        public void ChangeLinkedModel(LinkType linkType, CurrencyPair currencyPair)
        {
            if (linkType == LinkType.None)
                return;

            var linkedModel = _linkedModelDictionary[linkType];

            // Skip if the model is already populated with the correct information.
            if (currencyPair.GetLinkingSymbol() == linkedModel.DisplaySymbol &&
                currencyPair.ExchangeType == linkedModel.ExchangeType)
            {
                return;
            }

            // The task is not awaited, so the method returns before the model and the group have
            // been updated.
            Executor.AvoidMainThread(() =>
            {
                using (GetLock(linkType).EnterScope())
                {
                    var linkables = _typeToLinkables.GetValueOrDefault(linkType);

                    SetInitialLinkedModelValues(linkedModel, currencyPair);

                    if (linkables is not null && linkables.Count > 0)
                        UpdateInstrumentChangeForGroup(linkedModel);
                }

                return Task.CompletedTask;
            });
        }

        public void ClearLinkedModel(ILinkable linkable)
        {
            var linkedModel = ((IOneWayLinkable)linkable).LinkedModel;
            var linkType = linkedModel?.LinkType ?? LinkType.None;

            if (linkType == LinkType.None || linkedModel == null)
                return;

            Executor.AvoidMainThread(() =>
            {
                using (GetLock(linkType).EnterScope())
                {
                    var linkables = _typeToLinkables.GetValueOrDefault(linkType);

                    if (linkables is not null && linkables.Count > 0)
                    {
                        // The loop runs over a copy, so changes to the shared list during the
                        // member callbacks cannot break the enumeration.
                        linkables = linkables.ToList();
                        // Clears the instrument only; members stay registered and Taken is left as
                        // it is.
                        ResetLinkedModel(linkedModel);
                        foreach (var l in linkables)
                        {
                            l.ClearLinkedModel(linkedModel);
                        }
                    }
                }

                return Task.CompletedTask;
            });
        }

        public void ChangeAutoLinkedModel(ILinkable linkable)
        {
            var currencyPair = linkable.SelectedCurrencyPair;
            ChangeAutoLinkedModel(currencyPair);
        }

        public void ChangeAutoLinkedModel(CurrencyPair currencyPair)
        {
            var linkType = LinkType.LinkAuto;
            var newLinkedModel = _linkedModelDictionary[linkType];

            // The auto group has no member check here; the group sync below returns early if it
            // has no members.
            if (currencyPair.GetLinkingSymbol() != newLinkedModel.DisplaySymbol ||
                currencyPair.ExchangeType != newLinkedModel.ExchangeType)
            {
                Executor.AvoidMainThread(() =>
                {
                    lock (GetLock(linkType))
                    {
                        SetInitialLinkedModelValues(newLinkedModel, currencyPair);
                        UpdateInstrumentChangeForGroup(newLinkedModel);
                    }

                    return Task.CompletedTask;
                });
            }
        }

        private void UpdateInstrumentChangeForGroup(LinkedModel newLinkedModel)
        {
            var linkType = newLinkedModel.LinkType;

            if (linkType == LinkType.None)
                return;

            var linkables = _typeToLinkables.GetValueOrDefault(linkType);
            var target = _linkedModelDictionary[linkType];

            if (linkables is null || linkables.Count == 0)
                return;

            // Only members whose pair differs from the target are synced. In a group of three
            // where two already show the target pair, only one SyncLinkedModel call is made, and
            // the list is built before any call runs.
            var linkablesSnapshot = linkables
                .Where(linkable =>
                    linkable.SelectedCurrencyPair.GetLinkingSymbol() != target.DisplaySymbol ||
                    linkable.SelectedCurrencyPair.ExchangeType != target.ExchangeType)
                .ToList();

            foreach (var linkable in linkablesSnapshot)
            {
                linkable.SyncLinkedModel(target);
            }
        }
    }
}
