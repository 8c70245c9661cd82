/*
 * Image retrieval and upload keyed by Guid, plus helpers that work on the cache.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces {

	public interface IImages {

		IPromise<Image> Get (Guid id);
		IPromise<List<Image>> GetImages (HashSet<Guid> imageIds);
		IPromise Post (Image image);
		
		// Удобные методы именно для работы с кэшем
		void CacheLocal (Image image);
		/// <summary>
		/// These take a HashSet, so the same id cannot appear twice in one call.
		/// </summary>
		IPromise PrepareImages (HashSet<Guid> imageIds);
		bool AvailableInCache (HashSet<Guid> imageIds);

	}

}
