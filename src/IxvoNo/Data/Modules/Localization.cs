/*
 * Provides the list of available language packs and the translations in each pack, caching server
 * results in memory and on disk as JSON. Reads use memory first, then the server, and fall back to
 * disk only when the server call fails with DisconnectException. Edits go to the server first and
 * change the cached pack only after it succeeds.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;

namespace IxvoNo.Data.Modules
{
	public class Localization : ILocalization
	{
		/// <summary>
		/// Serializable wrapper, so the string array is cached as a single JSON object.
		/// </summary>
		[Serializable]
		private struct LocalizationsList
		{
			public string[] localizations;

			public LocalizationsList(string[] localizations)
			{
				this.localizations = localizations;
			}
		}

		private readonly Data data;
		private readonly ISmartCacheSingle<LocalizationsList> localizationsList;
		private readonly ISmartCacheMulti<DTS.KeyValuePairs> localizationPacks;

		/// <summary>
		/// Shared by the pack cache and GetCacheFileName, so both produce the same file name.
		/// </summary>
		private const string localizationFileNamePattern = "localizations_{0}.json";

		public Localization(Data data, ILocalCache localCache)
		{
			this.data = data;
			localizationsList = localCache.CreateSmartCacheSingleJson<LocalizationsList>("localizations_all.json");
			localizationPacks = localCache.CreateSmartCacheMultiJson<DTS.KeyValuePairs>(localizationFileNamePattern);
		}

		public IPromise<string[]> GetAll()
		{
			if (localizationsList.TryLoadFromMemory(out LocalizationsList list))
				return Deferred<string[]>.Resolved(list.localizations);

			Deferred<string[]> resultPromise = Deferred<string[]>.GetFromPool();
			data.ServerAPI.GetLanguagePacks()
				.Done(localizations =>
				{
					localizationsList.Save(new LocalizationsList(localizations));
					resultPromise.Resolve(localizations);
				})
				.Fail(ex =>
				{
					// Any other error, or a disconnect with no disk copy, rejects the promise.
					if (ex is DisconnectException && localizationsList.TryLoadFromDisk(out LocalizationsList list))
						resultPromise.Resolve(list.localizations);
					else
						resultPromise.Reject(ex);
				});
			return resultPromise;
		}

		/// <summary>
		/// A memory hit resolves at once; otherwise the server is asked and the pack is saved
		/// before the promise resolves.
		/// </summary>
		public IPromise<DTS.KeyValuePairs> GetById(string languagePackId)
		{
			// try load from memory
			if (localizationPacks.TryLoadFromMemory(languagePackId, out DTS.KeyValuePairs pack))
			{
				return Deferred<DTS.KeyValuePairs>.Resolved(pack);
			}

			// load from server
			Deferred<DTS.KeyValuePairs> resultPromise = Deferred<DTS.KeyValuePairs>.GetFromPool();
			data.ServerAPI.GetTranslations(languagePackId)
				.Done(pack2 =>
				{
					localizationPacks.Save(languagePackId, pack2);
					resultPromise.Resolve(pack2);
				})
				.Fail(ex =>
				{
					if(ex is DisconnectException && localizationPacks.TryLoadFromDisk(languagePackId, out DTS.KeyValuePairs pack))
						resultPromise.Resolve(pack);
					else
						resultPromise.Reject(ex);
				});
			return resultPromise;
		}

		public IPromise SetTranslation(string languagePackId, string key, string value)
		{
			IPromise promise = data.ServerAPI.SetTranslation(languagePackId, key, value);
			promise.Done(() =>
			{
				// Applied only after the server accepted the change, so the cache is never changed
				// for a rejected edit.
				localizationPacks.Edit(languagePackId, pack =>
				{
					pack.Set(key, value);
					return pack;
				});
			});
			return promise;
		}

		public IPromise DeleteTranslation(string languagePackId, string key)
		{
			IPromise promise = data.ServerAPI.DeleteTranslation(languagePackId, key);
			promise.Done(() =>
			{
				localizationPacks.Edit(languagePackId, pack =>
				{
					pack.Delete(key);
					return pack;
				});
			});
			return promise;
		}


		/// <summary>
		/// For example, the pack id "en" gives "localizations_en.json".
		/// </summary>
		public static string GetCacheFileName(string languagePackId)
		{
			return string.Format(localizationFileNamePattern, languagePackId);
		}
	}
}
