/*
 * Provides a MonoBehaviour base that hands out product prefabs and thumbnails through promises and
 * keeps product bundles on the device up to date, plus two JSON-backed indexes of bundle records.
 * Subclasses supply the actual loading, availability checks and update step. The base caches
 * prefab and thumbnail results and runs one update at a time behind a busy flag, folding requests
 * that arrive during a run into one pending request that runs next. PrepareProducts waits for the
 * first finished update and an idle bank before it checks availability and, if needed, updates.
 * LocalBundlesIndex and BundlePackMetaData each keep a dictionary keyed by bundle id and copy it
 * into a list for JsonUtility.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Timers;
using IxvoNo.Data.Enums;
using IxvoNo.RootInterfaces;
using IxvoNo.Root;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using ProductCreator.Runtime.BankWrapper;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Interfaces;
using UnityEngine;
using UnityTools.Runtime.StatefulEvent;
using GuidSerializable = IxvoNo.Common.Serialization.GuidSerializable;

namespace IxvoNo.ProductsBank
{
	public abstract class ProductsBankBase : MonoBehaviour
	{
		/// <summary>
		/// True while an update run is in progress, including queued follow-up runs and automatic
		/// retries; outside code observes it through BusyState.
		/// </summary>
		readonly StatefulEventInt<bool> busyState = StatefulEventInt.Create(false);

		protected abstract IPromise<BundlePackMode> UpdateProductsInternal(List<Guid> requiredProducts);

		protected abstract IPromise<GameObject> LoadProductFromBundle(Guid productId);

		protected abstract IPromise<Texture2D> LoadProductThumbnail(Guid productId);

		// Check availability without downloading
		protected abstract IPromise<bool> CheckProductsAvailability(List<Guid> productIds,
			bool sendErrorAboutMissingProduct);

		public abstract bool AvailableInCache(HashSet<Guid> productIds);

		public IStatefulEvent<bool> BusyState => busyState;
		
		/// <summary>
		/// Keyed by the Guid's string form; it holds the Deferred itself, so requests made while a
		/// load is still running share one promise.
		/// </summary>
		Dictionary<string, Deferred<GameObject>> cachedPrefabs = new Dictionary<string, Deferred<GameObject>>();
		Dictionary<string, Texture2D> cachedThumbnails = new Dictionary<string, Texture2D>();
		
		/// <summary>
		/// The load starts only on the first request for an id; later calls get the same Deferred,
		/// settled or not. A rejected load stays in the cache, so later calls also see the
		/// rejection until ClearCachedProducts empties it.
		/// </summary>
		public IPromise<GameObject> GetProductPrefab(Guid productId)
		{
			var productIDstring = productId.ToString();
			if (!cachedPrefabs.ContainsKey(productIDstring))
			{
				cachedPrefabs.Add(productIDstring, new Deferred<GameObject>());
				LoadProductFromBundle(productId).Done(prefab =>
				{
					cachedPrefabs[productIDstring].Resolve(prefab);
				}).Fail(() =>
				{
					cachedPrefabs[productIDstring].Reject();
				});
			}

			return cachedPrefabs[productIDstring];
		}

		/// <summary>
		/// Unlike prefabs, only successfully loaded textures are cached. A failed load is attempted
		/// again on the next call, and two calls made before the first load finishes each start
		/// their own load.
		/// </summary>
		public IPromise<Texture2D> GetProductThumbnail(Guid productId)
		{
			var deferred = new Deferred<Texture2D>();
			var productIDstring = productId.ToString();
			if (cachedThumbnails.ContainsKey(productIDstring))
			{
				deferred.Resolve(cachedThumbnails[productIDstring]);
			}
			else
			{
				LoadProductThumbnail(productId).Done(thumbnail =>
				{
					cachedThumbnails[productIDstring] = thumbnail;
					deferred.Resolve(thumbnail);
				}).Fail(() =>
				{
					deferred.Reject();
				});
			}

			return deferred;
		}

		public IPromise PrepareProducts(List<Guid> productIds)
		{
			var deferred = new Deferred();
			LogMessage("preparing {0} products before we load document", productIds.Count);
			// Waits until at least one update run has finished with nothing queued and no run is
			// in progress, so the availability check sees the bundles from a finished download.
			Timers.WaitForTrue(() => firstDownloadCompleted && !busyState.Value).Done(() =>
			{
				CheckProductsAvailability(productIds, false).Done(productsAvailable =>
				{
					if (productsAvailable)
					{
						// everything is ok, all bundles exist on device
						LogMessage("all products already downloaded - skipping");
						deferred.Resolve();
					}
					else
					{
						// some bundles are missing, we need to download them (if we're online)
						UpdateProducts(productIds).Done(() =>
						{
							LogMessage("all products sucessfully prepared");
							deferred.Resolve();
						}).Fail(ex =>
						{
							LogMessage("products download request failed");
							deferred.Reject(ex);
						});
					}
				}).Fail(ex =>
				{
					LogMessage("failed to check for products availability");
					deferred.Reject(ex);
				});
			}).Fail(ex =>
			{
				deferred.Reject(ex);
			});

			return deferred;
		}

		public IPromise<bool> CheckOfflineAvailability(List<Guid> productIds)
		{
			// Passes false for sendErrorAboutMissingProduct, as PrepareProducts does.
			return CheckProductsAvailability(productIds, false);
		}

		/// <summary>
		/// Drops all cached prefab promises so the next GetProductPrefab loads again, then asks
		/// Unity to unload assets that are no longer referenced; cached thumbnails are kept.
		/// </summary>
		protected void ClearCachedProducts()
		{
			cachedPrefabs.Clear();
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// When the configuration turns preloading off, an update still runs with an empty list.
		/// Otherwise the ids come from the categories, and if that lookup fails the whole method
		/// runs again after Timers.Wait(5), repeating until a lookup succeeds.
		/// </summary>
		protected void UpdateProducts()
		{
			if (!Core_old.GetConfiguration().PreloadProductBundles)
			{
				UpdateProducts(new List<Guid>());
				return;
			}

			GetRequiredProductIds().Done(products =>
			{
				UpdateProducts(products);
			}).Fail(() =>
			{
				Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.device_error, "GetRequiredProductIds() method failed");
				Timers.Wait(5).Done(UpdateProducts);
			});
		}

		protected static string NormalizeProductId(Guid productId)
		{
			return NormalizeProductId(productId.ToString());
		}

		protected static string NormalizeProductId(string productId)
		{
			// Lower-cases the id, so ids that differ only in letter case map to the same string.
			return productId.ToLower();
		}

		protected static string BundleFileNameForProductId(Guid productId)
		{
			return NormalizeProductId(productId);
		}

		/// <summary>
		/// Collects the product ids requested while a run is busy. Every such caller gets the same
		/// ResultPromise, which settles when the follow-up run ends. Ids are appended without
		/// removing duplicates.
		/// </summary>
		class PendingUpdateRequest
		{
			public PendingUpdateRequest()
			{
				RequiredProducts = new List<Guid>();
				ResultPromise = new Deferred();
			}

			public List<Guid> RequiredProducts { get; private set; }

			public Deferred ResultPromise { get; private set; }
		}

		PendingUpdateRequest pendingUpdateRequest;
		/// <summary>
		/// Set only after a run finishes with no queued request; PrepareProducts waits for it.
		/// </summary>
		bool firstDownloadCompleted;

		protected void LogMessage(string message, params object[] args)
		{
			Common.LogHelper.Collector.LogInfo(this, String.Format(message, args));
		}

		/// <summary>
		/// If a run is active, the ids are merged into the single pending request and the caller
		/// gets its shared promise. Otherwise the bank is marked busy before the run starts, so a
		/// call that arrives meanwhile is queued.
		/// </summary>
		IPromise UpdateProducts(List<Guid> requiredProducts)
		{
			if (busyState.Value)
			{
				if (pendingUpdateRequest == null)
					pendingUpdateRequest = new PendingUpdateRequest();
				pendingUpdateRequest.RequiredProducts.AddRange(requiredProducts);
				return pendingUpdateRequest.ResultPromise;
			}

			busyState.Set(true);
			return UpdateProductsIgnoreBusy(requiredProducts);
		}

		/// <summary>
		/// Runs one update without checking the busy state. On success it first drains the pending
		/// request by starting a new run for it, and busy stays true. Only a run that finds nothing
		/// pending clears busy, sets firstDownloadCompleted and, for an Offline result, shows the
		/// offline notice.
		/// </summary>
		IPromise UpdateProductsIgnoreBusy(List<Guid> requiredProducts)
		{
			return UpdateProductsInternal(requiredProducts).Done(result =>
			{
				if (pendingUpdateRequest != null)
				{
					// we return any PendingUpdateRequest first (products added via LoadDocument that were not include in our current download request)
					var request = pendingUpdateRequest;
					pendingUpdateRequest = null;
					UpdateProductsIgnoreBusy(request.RequiredProducts).Done(() =>
					{
						request.ResultPromise.Resolve();
					}).Fail(ex =>
					{
						request.ResultPromise.Reject(ex);
					});
				}
				else
				{
					if (result == BundlePackMode.Offline)
					{
						Core_old.GetUIRoot().ShowMessagePopup(LocalizationKey.BundlePack_OfflineMode_Notification);
					}
					firstDownloadCompleted = true;
					busyState.Set(false);
				}
			}).Fail(ex =>
			{
				// allowAutoRestart is set by a pause and cleared here, so each pause allows one
				// automatic retry; busy stays true through the wait and the retry.
				if (allowAutoRestart)
				{
					allowAutoRestart = false;
					// if we get here, the application was paused while we were downloading products- we better retry automatically in that case
					Timers.Wait(5).Done(() =>
					{
						UpdateProductsIgnoreBusy(requiredProducts);
					});
				}
				else
				{
					Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.device_error, "update product bundles process failed: {0}", ex.Message);
					Common.LogHelper.Collector.LogException(ex);
					Core_old.GetUIRoot().ShowErrorPopup(API.Enums.ServerError.InternalError);
					// Busy is cleared before the retry button appears because its handler goes
					// through UpdateProducts, which would otherwise queue the ids instead of
					// running them.
					busyState.Set(false);
					Core_old.GetUIRoot().ShowRetryButton().Done(() =>
					{
						UpdateProducts(requiredProducts);
					});
				}
			});
		}

		bool allowAutoRestart;

		/// <summary>
		/// Unity calls this on both pause and resume; only a pause arms the retry, and resuming
		/// does not disarm it.
		/// </summary>
		void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus)
				allowAutoRestart = true;
		}

		/// <summary>
		/// With a current user and team, that team's active categories are used; otherwise the
		/// global categories are used.
		/// </summary>
		IPromise<List<Guid>> GetRequiredProductIds()
		{
			var deferred = new Deferred<List<Guid>>();
			TeamInfo ti;
			UserInfo ui;
			if (Root.Root.Profile.TryGetCurrents(out ui, out ti))
			{
				Root.Root.Data.Categories.GetActive(ti.id).Done(categories =>
				{
					deferred.Resolve(ExtractProductsFromCategories(categories));
				}).Fail(() =>
				{
					deferred.Reject();
				});
			}
			else
			{
				Root.Root.Data.Categories.GetGlobal().Done(categories =>
				{
					deferred.Resolve(ExtractProductsFromCategories(categories));
				}).Fail(() =>
				{
					deferred.Reject();
				});
			}

			return deferred;
		}

		/// <summary>
		/// Flattens the product lists of all categories, keeping the first occurrence of each id in
		/// order, so [[a, b], [b, c]] gives [a, b, c]. It then removes the products served by the
		/// v2 bank through the static helper, which needs a ProductsBankBelnomex to have been
		/// constructed.
		/// </summary>
		List<Guid> ExtractProductsFromCategories(CategoriesList categories)
		{
			var ret = new List<Guid>();
			foreach (var category in categories.categories)
			{
				foreach (var product in category.products)
				{
					if (!ret.Contains(product))
						ret.Add(product);
				}
			}

			return ProductsBankBelnomex.TMP_RemoveV2Products(ret);
		}
	}

	[Serializable]
	public class CacheData
	{
		public string downloadedBundlesPackName;
	}

	/// <summary>
	/// Records of bundles stored on the device, keyed by bundle id. The dictionary is the working
	/// copy; _allBundles is the list form that JsonUtility writes and reads, filled from the
	/// dictionary just before serialising.
	/// </summary>
	public class LocalBundlesIndex
	{
		[SerializeField] List<BundleInfo> _allBundles = new List<BundleInfo>();
		Dictionary<string, BundleInfo> allBundles = new Dictionary<string, BundleInfo>();

		public string GetAsJson()
		{
			_allBundles = new List<BundleInfo>(allBundles.Values);
			return JsonUtility.ToJson(this);
		}

		/// <summary>
		/// Rebuilds the dictionary from the deserialised list. Any exception, including a duplicate
		/// BundleId that makes Dictionary.Add throw, is logged together with the JSON and yields an
		/// empty index instead.
		/// </summary>
		public static LocalBundlesIndex GetFromJson(string json)
		{
			try
			{
				var ret = JsonUtility.FromJson<LocalBundlesIndex>(json);
				ret._allBundles.ForEach(x => ret.allBundles.Add(x.BundleId, x));
				return ret;
			}
			catch (Exception ex)
			{
				Core_old.GetLogKeeper().LogError(typeof(LocalBundlesIndex), LocalizationKey.device_error,
					"json parse error: {0}, json contents: {1}", ex.Message, json);
				return new LocalBundlesIndex();
			}
		}

		public bool Exists(string bundleId)
		{
			return allBundles.ContainsKey(bundleId);
		}

		public bool ExistsAll(List<Guid> bundleIds)
		{
			// Compares by Guid.ToString(), so stored ids must use that same format to match.
			return bundleIds.TrueForAll(x => Exists(x.ToString()));
		}

		public BundleInfo GetBundleInfo(string bundleId)
		{
			if (Exists(bundleId))
				return allBundles[bundleId];
			return null;
		}

		public void Remove(string bundleId)
		{
			if (Exists(bundleId))
				allBundles.Remove(bundleId);
		}

		/// <summary>
		/// Replaces any existing record for the id rather than merging fields into it.
		/// </summary>
		public void Set(string bundleId, string thumbnailPath, byte[] md5)
		{
			Remove(bundleId);
			allBundles.Add(bundleId, new BundleInfo
			{
				BundleId = bundleId,
				ThumbnailPath = thumbnailPath,
				MD5 = md5
			});
		}

		public HashSet<string> GetAllStoredBundleIds()
		{
			return new HashSet<string>(allBundles.Keys);
		}

		public int GetStoredBundlesCount()
		{
			return allBundles.Count;
		}
		
		[Serializable]
		public class BundleInfo
		{
			public string BundleId;
			public string ThumbnailPath;
			public byte[] MD5;
		}
	}

	/// <summary>
	/// Bundle records described by a bundle pack, each with a thumbnail path, a group and an MD5,
	/// serialised through the same dictionary-to-list scheme as LocalBundlesIndex.
	/// </summary>
	public class BundlePackMetaData
	{
		[SerializeField] List<BundleInfo> _allBundles = new List<BundleInfo>();
		Dictionary<string, BundleInfo> allBundles = new Dictionary<string, BundleInfo>();

		public string GetAsJson()
		{
			_allBundles = new List<BundleInfo>(allBundles.Values);
			return JsonUtility.ToJson(this);
		}

		public static BundlePackMetaData GetFromJson(string json)
		{
			try
			{
				var ret = JsonUtility.FromJson<BundlePackMetaData>(json);
				ret._allBundles.ForEach(x => ret.allBundles.Add(x.BundleID, x));
				return ret;
			}
			catch (Exception ex)
			{
				Core_old.GetLogKeeper().LogError(typeof(BundlePackMetaData), LocalizationKey.device_error, "json parse error: {0}, json contents: {1}", ex.Message,
					json);
				return new BundlePackMetaData();
			}
		}

		/// <summary>
		/// This method and the two Add methods after it create the record on first use, so fields
		/// can be filled in any order.
		/// </summary>
		public void AddThumbnailPath(string bundleId, string thumbnailPath)
		{
			GetBundleInfo(bundleId, true).ThumbnailPath = thumbnailPath;
		}

		public void AddGroup(string bundleId, string groupName)
		{
			GetBundleInfo(bundleId, true).GroupName = groupName;
		}

		public void AddMD5(string bundleId, byte[] md5)
		{
			GetBundleInfo(bundleId, true).md5 = md5;
		}

		BundleInfo GetBundleInfo(string bundleId, bool createIfNotExists)
		{
			if (BundleExists(bundleId))
			{
				return allBundles[bundleId];
			}
			else
			{
				if (createIfNotExists)
				{
					var ret = new BundleInfo {BundleID = bundleId};
					allBundles.Add(bundleId, ret);
					return ret;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Returns true when the id is unknown (after logging), when the thumbnail paths differ
		/// ignoring case, when either hash is null or their lengths differ, or when any byte
		/// differs. For example, paths "A/b.png" and "a/B.png" with equal hashes count as
		/// unchanged.
		/// </summary>
		public bool Differs(string bundleId, string thumbnailPath, byte[] md5)
		{
			var info = GetBundleInfo(bundleId, false);
			if (info == null)
			{
				Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.BundlePack_OfflineMode_Notification,
					"bundle with id {0} not found on server - should not call \"Differs\" method", bundleId);
				return true;
			}

			if (!String.Equals(thumbnailPath, info.ThumbnailPath, StringComparison.OrdinalIgnoreCase))
				return true;
			if (md5 == null || info.md5 == null || md5.Length != info.md5.Length)
				return true;
			for (int i = 0; i < md5.Length; i++)
			{
				if (md5[i] != info.md5[i])
					return true;
			}
			return false;
		}

		public List<string> GetAllBundleIds()
		{
			return new List<string>(allBundles.Keys);
		}

		/// <summary>
		/// This getter and the next read GetBundleInfo without creating a record, so the id must
		/// exist; check with BundleExists first.
		/// </summary>
		public string GetGroupForBundle(string bundleId)
		{
			return GetBundleInfo(bundleId, false).GroupName;
		}

		public string GetThumbnailPathForBundle(string bundleId)
		{
			return GetBundleInfo(bundleId, false).ThumbnailPath;
		}

		/// <summary>
		/// Group names match ignoring case; the order of the result follows dictionary enumeration.
		/// </summary>
		public List<string> GetGroupBundles(string groupName)
		{
			return new List<BundleInfo>(allBundles.Values)
				.FindAll(x => String.Equals(x.GroupName, groupName, StringComparison.OrdinalIgnoreCase))
				.ConvertAll(x => x.BundleID);
		}

		public bool BundleExists(string bundleId)
		{
			return allBundles.ContainsKey(bundleId);
		}
		
		[Serializable]
		class BundleInfo
		{
			public string BundleID;
			public string ThumbnailPath;
			public string GroupName;
			public byte[] md5;
		}
	}
}
