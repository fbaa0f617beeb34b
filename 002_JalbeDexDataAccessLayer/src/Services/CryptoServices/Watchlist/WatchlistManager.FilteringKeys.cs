/*
 * Restores and re-filters watchlist contents by exchange and market type. It uses two lock scopes:
 * the shared _syncRoot for the groups and the watchlist map, and each watchlist object for its own
 * key sets. Each method takes these locks one after another, not nested, and passes results out
 * through captured locals. Currency pairs are added and market subscriptions synced only after the
 * shared lock is released.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Records;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist
{
	public partial class WatchlistManager
	{
		/// <summary>
		/// Under the shared lock, gathers restorable pairs for each group. It then adds those pairs
		/// outside the lock, and finally swaps adders on each snapshotted watchlist that lists
		/// exchangeType as unavailable.
		/// </summary>
		private async Task RestoreUnavailableItemsAsync(CommonExchangeType exchangeType)
		{
			List<WatchlistModel> watchlists = new List<WatchlistModel>();
			Dictionary<WatchlistGroupModel, List<CurrencyPair>> restoredPairs = new Dictionary<WatchlistGroupModel, List<CurrencyPair>>();
			await RunLockedAsync(_syncRoot, async delegate
			{
				// The watchlists are snapshotted so they can be iterated after the lock is
				// released.
				watchlists = _watchlists.Keys.ToList();
				foreach (WatchlistGroupModel watchlistGroupModel in WatchlistGroupModels)
				{
					if (watchlistGroupModel.UnavailableCurrencyPairs.Any())
					{
						// Only keys the repository does not already hold are passed to FromSaved.
						List<CurrencyPairKey> list = watchlistGroupModel.UnavailableCurrencyPairs.Where((CurrencyPairKey k) => !CommonMarketCurrencyRepository.ContainsCurrencyPair(k)).ToList();
						if (list.Any())
						{
							List<CurrencyPair> value = CommonMarketCurrencyRepository.FromSaved(list, out var notDownloadedCurrencyPairs).ToList();
							// A group is restored only when FromSaved returns pairs and reports no
							// not-downloaded ones; otherwise the group is left unchanged.
							if (value.Any() && !notDownloadedCurrencyPairs.Any())
							{
								// Keeps only the keys that the repository now contains.
								watchlistGroupModel.UnavailableCurrencyPairs = watchlistGroupModel.UnavailableCurrencyPairs.Where((CurrencyPairKey k) => CommonMarketCurrencyRepository.ContainsCurrencyPair(k)).ToList();
								restoredPairs[watchlistGroupModel] = value;
							}
						}
					}
				}
			});
			foreach (WatchlistGroupModel key in restoredPairs.Keys)
			{
				List<CurrencyPair> value2 = restoredPairs[key];
				foreach (CurrencyPair item in value2)
				{
					await AddCurrencyPairToGroup(item, key);
				}
			}
			foreach (WatchlistModel item2 in watchlists)
			{
				bool flag = false;
				// Each watchlist's own lock guards the read of its UnavailableExchanges.
				await RunLockedAsync(item2, async delegate
				{
					flag = item2.UnavailableExchanges.Contains(exchangeType);
				});
				if (flag)
				{
					SwapAdders(item2, item2.EnabledExchangeAndMarketTypeKeys.ToList(), exchangeType);
				}
			}
		}

		private async Task ApplyFilteringKeysAsync(WatchlistModel watchlist, List<ExchangeAndMarketTypeKey> keys)
		{
			HashSet<ExchangeAndMarketTypeKey> enabledKeys = null;
			IReadOnlyList<ExchangeAndMarketTypeKey> subscriptions = null;
			// The filtering keys are set before CollectEnabledKeys reads them, under the same
			// watchlist lock.
			await RunLockedAsync(watchlist, async delegate
			{
				watchlist.FilteringExchangeAndMarketTypeKeys = keys.ToHashSet();
				enabledKeys = CollectEnabledKeys(watchlist);
			});
			await RunLockedAsync(_syncRoot, async delegate
			{
				ApplyEnabledKeys(watchlist, enabledKeys);
				subscriptions = GetFilteringSubscriptions();
			});
			// Skipped before initialization or when GetFilteringSubscriptions returns null; the
			// sync runs outside both locks.
			if (_isInitialized && subscriptions != null)
			{
				await _marketSubscriptionService.SyncMarketSubscriptionsAsync(subscriptions);
			}
			await RunLockedAsync(watchlist, async delegate
			{
				await RefreshWatchlistAsync(watchlist);
			});
		}

		/// <summary>
		/// Follows the same sequence as ApplyFilteringKeysAsync, but swaps adders for the given
		/// keys and exchange type instead of recomputing enabled keys, and does not refresh the
		/// watchlist.
		/// </summary>
		private async Task SwapFilteringKeysAsync(WatchlistModel watchlist, List<ExchangeAndMarketTypeKey> keys, CommonExchangeType? exchangeType)
		{
			HashSet<ExchangeAndMarketTypeKey> enabledKeys = null;
			IReadOnlyList<ExchangeAndMarketTypeKey> subscriptions = null;
			await RunLockedAsync(watchlist, async delegate
			{
				watchlist.FilteringExchangeAndMarketTypeKeys = keys.ToHashSet();
			});
			await RunLockedAsync(_syncRoot, async delegate
			{
				SwapAdders(watchlist, keys, exchangeType);
				subscriptions = GetFilteringSubscriptions();
			});
			if (_isInitialized && subscriptions != null)
			{
				await _marketSubscriptionService.SyncMarketSubscriptionsAsync(subscriptions);
			}
		}
	}
}
