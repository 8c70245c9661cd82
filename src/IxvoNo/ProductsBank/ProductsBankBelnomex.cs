/*
 * Routes product requests between a legacy bank and a second product source read through
 * EditorProductsBankWrapper. The constructor loads that source's product list once and registers
 * the object as the static instance behind TMP_RemoveV2Products. Lookups for ids in the list are
 * served from the wrapper, with prefabs cached by Guid. Every other id, and all preparation and
 * availability checks, go to the legacy bank with the list's ids removed first.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.RootInterfaces;
using ProductCreator.Runtime.BankWrapper;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Interfaces;
using UnityEngine;
using UnityTools.Runtime.StatefulEvent;
using Convert = System.Convert;

namespace IxvoNo.ProductsBank
{
	using Interfaces.Legacy;
	
	using ProductCreator.Runtime.Shared.Interfaces;
	
	
	public class ProductsBankBelnomex : IProductsBank, IProductsProvider
	{
		static ProductsBankBelnomex instance;
		readonly IProductsBank legacyBank;
		readonly IBankWrapperReadOnly bankWrapper;
		readonly List<ProductSummary> productsV2;
		public IStatefulEvent<bool> BusyState => legacyBank.BusyState;
		public IStatefulEvent<float> DownloadProgress => legacyBank.DownloadProgress;

		readonly Dictionary<Guid, GameObject> productsCache = new Dictionary<Guid, GameObject>();

		internal ProductsBankBelnomex(IProductsBank legacyBank)
		{
			this.legacyBank = legacyBank;
			bankWrapper = new EditorProductsBankWrapper();
			productsV2 = new List<ProductSummary>(bankWrapper.LoadProducts());
			// The most recently constructed bank becomes the one the static helper uses.
			instance = this;
		}

		public bool AvailableInCache(HashSet<Guid> productIds)
		{
			return legacyBank.AvailableInCache(new(RemoveV2Products(productIds)));
		}

		/// <summary>
		/// Each cache miss searches the list linearly; loaded prefabs stay cached for the object's
		/// lifetime.
		/// </summary>
		public IPromise<GameObject> GetProductPrefab(Guid productId)
		{
			if (productsCache.TryGetValue(productId, out var prefab))
				return Deferred<GameObject>.Resolved(prefab);

			foreach (var product in productsV2)
			{
				if (productId == product.productId)
				{
					prefab = bankWrapper.LoadProduct(product.productId).gameObject;
					productsCache.Add(productId, prefab);
					return Deferred<GameObject>.Resolved(prefab);
				}
			}

			return legacyBank.GetProductPrefab(productId);
		}

		/// <summary>
		/// Textures from the wrapper are not cached and are loaded again on each call.
		/// </summary>
		public IPromise<Texture2D> GetProductThumbnail(Guid productId)
		{
			foreach (var product in productsV2)
			{
				if (productId == product.productId)
					return Deferred<Texture2D>.Resolved(bankWrapper.LoadTexture(product.thumbnailId));
			}

			return legacyBank.GetProductThumbnail(productId);
		}

		public IPromise<List<string>> GetAllAvailableBundleIds()
		{
			var result = Deferred<List<string>>.GetFromPool();
			
			// Appends the v2 ids to the list the legacy bank returned, changing that list in
			// place.
			legacyBank.GetAllAvailableBundleIds().Done(list =>
			{
				list.AddRange(productsV2.ConvertAll(x => x.productId.ToString()));
				result.Resolve(list);
			}).Fail(ex => result.Reject(ex));
			
			return result;
		}

		public IPromise PrepareProducts(List<Guid> productIds)
		{
			return legacyBank.PrepareProducts(RemoveV2Products(productIds));
		}

		public IPromise<bool> CheckOfflineAvailability(List<Guid> productIds)
		{
			return legacyBank.CheckOfflineAvailability(RemoveV2Products(productIds));
		}

		/// <summary>
		/// Only product ids that TryGetGuid parses are removed, and List.Remove drops one
		/// occurrence per product, so input [x, x, y] with x in the list gives [x, y].
		/// </summary>
		List<Guid> RemoveV2Products(IEnumerable<Guid> productIds)
		{
			var guids = new List<Guid>(productIds);
			foreach (var product in productsV2)
			{
				if (product.productId.TryGetGuid(out var guid))
					guids.Remove(guid);
			}
			return guids;
		}

		public static List<Guid> TMP_RemoveV2Products(IEnumerable<Guid> productIds) =>
			instance.RemoveV2Products(productIds);
	}
}
