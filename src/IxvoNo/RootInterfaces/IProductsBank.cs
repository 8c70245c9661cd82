/*
 * Asynchronous product store: it loads prefabs and thumbnails by product Guid, lists bundle ids,
 * prepares products and checks their offline availability. Busy state and download progress are
 * exposed as stateful events.
 */
using IxvoNo.Common.Promises;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityTools.Runtime.StatefulEvent;
using IxvoNo.Interfaces.Legacy;

namespace IxvoNo.RootInterfaces
{
	public interface IProductsBank : IProductsProvider
	{
		IStatefulEvent<bool> BusyState { get; }
		IStatefulEvent<float> DownloadProgress { get; }

		IPromise<GameObject> GetProductPrefab(Guid productId);
		IPromise<Texture2D> GetProductThumbnail(Guid productId);
		IPromise<List<string>> GetAllAvailableBundleIds();
		IPromise PrepareProducts(List<Guid> productIds);
		IPromise<bool> CheckOfflineAvailability(List<Guid> productIds);
	}
}
