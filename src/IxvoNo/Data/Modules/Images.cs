/*
 * Loads images by id from the map of running requests, from a disk cache of raw file bytes, or
 * from the server, and saves server results to disk. Get rejects ids equal to nullImageId and the
 * batch methods skip them. The cache converts images with ImageToBytes and BytesToImage and has
 * ImageDestructor registered as its object destructor.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;
using UnityEngine;

namespace IxvoNo.Data.Modules
{
	public class Images : IImages
	{
		private readonly Guid nullImageId;
		private readonly Data data;
		private readonly ISmartCacheMulti<DTS.Image> texturesCache;
		private readonly Dictionary<Guid, IPromise<DTS.Image>> requestsInProgress = new Dictionary<Guid, IPromise<DTS.Image>>();
		
		public Images(Data data, ILocalCache localCache)
		{
			this.data = data;
			texturesCache = localCache.CreateSmartCacheMultiBinary<DTS.Image>("texture_{0}.png", ImageToBytes, BytesToImage);
			texturesCache.SetObjectDestructor(ImageDestructor);
		}

		public IPromise<DTS.Image> Get(Guid imageId)
		{
			if(imageId == nullImageId)
				return Deferred<DTS.Image>.Rejected(new NotFoundException("empty image"));

			// A server fetch already running for this id is returned as is, so one id starts at
			// most one request at a time.
			if (requestsInProgress.ContainsKey(imageId))
				return requestsInProgress[imageId];

			// try load from disk cache
			if (texturesCache.TryLoadFromDisk(imageId.ToString(), out DTS.Image image))
			{
				// BytesToImage builds the image from bytes alone, so it is recreated here with the
				// requested id.
				return Deferred<DTS.Image>.Resolved(DTS.Image.Create(imageId, image));
			}

			IPromise<DTS.Image> imagePromise = data.ServerAPI.GetImage(imageId);
			requestsInProgress.Add(imageId, imagePromise);
			imagePromise.Done(image => { texturesCache.Save(imageId.ToString(), image); });
			// Removed on success or failure, so a failed id is fetched again on the next call.
			imagePromise.Always(() => { requestsInProgress.Remove(imageId); });
			return imagePromise;
		}


		public IPromise<List<DTS.Image>> GetImages(HashSet<Guid> imageIds)
		{
			List<DTS.Image> resultList = new List<DTS.Image>();
			List<IPromise> promiseList = new List<IPromise>();

			foreach (Guid guid in imageIds)
			{
				if(guid == nullImageId)
					continue;
				
				IPromise<DTS.Image> imagePromis = Get(guid);
				// Results are added as each promise completes, so the list order need not match
				// the input set.
				imagePromis.Done(img => resultList.Add(img));
				promiseList.Add(imagePromis);
			}

			Deferred<List<DTS.Image>> result = Deferred<List<DTS.Image>>.GetFromPool();

			Deferred.All(promiseList)
				.Done(() => result.Resolve(resultList))
				.Fail(ex => result.Reject(ex));
			return result;
		}

		public IPromise Post(DTS.Image image)
		{
			// Written to the local cache before the upload, so the image stays cached even if the
			// post fails.
			texturesCache.Save(image.id.ToString(), image);
			return data.ServerAPI.PostImage(image);
		}

		public void CacheLocal(DTS.Image image)
		{
			texturesCache.CacheInMemoryOnly(image.id.ToString(), image);
		}

		public IPromise PrepareImages(HashSet<Guid> imageIds)
		{
			List<IPromise> promiseList = new List<IPromise>();
			foreach (Guid guid in imageIds)
			{
				if(guid == nullImageId)
					continue;
				
				promiseList.Add(Get(guid));
			}

			return Deferred.All(promiseList);
		}

		/// <summary>
		/// Checks disk only; an empty set returns true.
		/// </summary>
		public bool AvailableInCache(HashSet<Guid> imageIds)
		{
			foreach (Guid guid in imageIds)
			{
				if (!texturesCache.ExistsOnDisk(guid.ToString()))
					return false;
			}

			return true;
		}

		
		internal void ClearMemoryCache()
		{
			texturesCache.ClearMemoryCache();
		}

		
		private static byte[] ImageToBytes(DTS.Image image)
		{
			return image.ImageFile.Body;
		}

		private static DTS.Image BytesToImage(byte[] bytes)
		{
			return DTS.Image.Create(FileWrapper.FromFileName("file", bytes));
		}

		private static void ImageDestructor(DTS.Image image)
		{
			// Destroys a texture only if one was created, then unloads assets that are no longer
			// referenced.
			if (image.TextureCreated)
			{
				LogHelper.Collector.LogWarning(image.Texture, $"destroying: {image.Texture.name} ({image.Texture.width}x{image.Texture.height})");
				UnityEngine.Object.Destroy(image.Texture);
				Resources.UnloadUnusedAssets();
			}
		}
	}
}
