/*
 * Holds private and shared key/value settings in two separate JSON-backed caches that use
 * identical read and write logic. Full-list reads try memory, then the server, then the disk copy
 * on DisconnectException. Single-key reads load the whole list and search it. Enum-keyed overloads
 * turn the key into a string and forward to the string-keyed methods. Writes and deletes call the
 * server first and patch the cached list only after that promise succeeds, so a failed call leaves
 * the cache as it was.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;

namespace IxvoNo.Data.Modules
{
	public class Settings : ISettings
	{
		private readonly Data data;

		/// <summary>
		/// Kept in separate files, so a write to one scope never alters the other's cached list.
		/// </summary>
		private readonly ISmartCacheSingle<KeyValuePairs> privateSettings;
		private readonly ISmartCacheSingle<KeyValuePairs> sharedSettings;

		public Settings(Data data, ILocalCache localCache)
		{
			this.data = data;

			privateSettings = localCache.CreateSmartCacheSingleJson<KeyValuePairs>("settings_private.json");
			sharedSettings = localCache.CreateSmartCacheSingleJson<KeyValuePairs>("settings_shared.json");
		}

		public IPromise<KeyValuePairs> GetAllPrivate()
		{
			if (privateSettings.TryLoadFromMemory(out KeyValuePairs settings))
			{
				return Deferred<KeyValuePairs>.Resolved(settings);
			}

			Deferred<KeyValuePairs> resultPromise = Deferred<KeyValuePairs>.GetFromPool();
			data.ServerAPI.GetAllPrivateSettings()
			.Done(settings =>
			{
				privateSettings.Save(settings);

				resultPromise.Resolve(settings);
			})
			.Fail(ex =>
			{
				if (ex is DisconnectException && privateSettings.TryLoadFromDisk(out KeyValuePairs settingsContainer))
				{
					resultPromise.Resolve(settingsContainer);
				}
				else
				{
					resultPromise.Reject(ex);
				}
			});

			return resultPromise;
		}

		public IPromise<KeyValuePairs> GetAllShared()
		{
			if (sharedSettings.TryLoadFromMemory(out KeyValuePairs settings))
			{
				return Deferred<KeyValuePairs>.Resolved(settings);
			}

			Deferred<KeyValuePairs> resultPromise = Deferred<KeyValuePairs>.GetFromPool();
			data.ServerAPI.GetAllSharedSettings()
			.Done(settings =>
			{
				sharedSettings.Save(settings);

				resultPromise.Resolve(settings);
			})
			.Fail(ex =>
			{
				if (ex is DisconnectException && sharedSettings.TryLoadFromDisk(out KeyValuePairs settingsContainer))
				{
					resultPromise.Resolve(settingsContainer);
				}
				else
				{
					resultPromise.Reject(ex);
				}
			});

			return resultPromise;
		}

		public IPromise<string> Get(SettingPrivateKey key)
		{
			// The enum member's name becomes the key string, so renaming a member changes which
			// stored setting it reads and writes.
			return GetPrivate(key.ToString());
		}

		public IPromise<string> GetPrivate(string key)
		{
			Deferred<string> result = Deferred<string>.GetFromPool();
			GetAllPrivate()
			.Done(settings =>
			{
				// A missing key rejects with NotFoundException, kept distinct from load or server
				// errors, which are passed on unchanged.
				if (settings.TryGet(key, out string value))
				{
					result.Resolve(value);
				}
				else
				{
					result.Reject(new NotFoundException());
				}
			})
			.Fail(ex =>
			{
				result.Reject(ex);
			});

			return result;
		}

		public IPromise<string> Get(SettingSharedKey key)
		{
			return GetShared(key.ToString());
		}

		public IPromise<string> GetShared(string key)
		{
			Deferred<string> result = Deferred<string>.GetFromPool();
			GetAllShared()
			.Done(settings =>
			{
				if (settings.TryGet(key, out string value))
				{
					result.Resolve(value);
				}
				else
				{
					result.Reject(new NotFoundException());
				}
			})
			.Fail(ex =>
			{
				result.Reject(ex);
			});

			return result;
		}

		public IPromise Set(SettingPrivateKey key, string value)
		{
			return SetPrivate(key.ToString(), value);
		}

		public IPromise SetPrivate(string key, string value)
		{
			// The caller receives the server promise itself, and the cached list is patched only
			// if that promise succeeds.
			IPromise result = data.ServerAPI.SetPrivateSetting(key, value);
			result.Done(() =>
			{
				privateSettings.Edit(settings =>
				{
					Set(ref settings, key, value);
					return settings;
				});
			});

			return result;
		}

		public IPromise Set(SettingSharedKey key, string value)
		{
			return SetShared(key.ToString(), value);
		}

		public IPromise SetShared(string key, string value)
		{
			IPromise result = data.ServerAPI.SetSharedSetting(key, value);
			result.Done(() =>
			{
				sharedSettings.Edit(settings =>
				{
					Set(ref settings, key, value);
					return settings;
				});
			});

			return result;
		}

		public IPromise Delete(SettingPrivateKey key)
		{
			return DeletePrivate(key.ToString());
		}

		public IPromise DeletePrivate(string key)
		{
			// Deleting a key the cache does not hold still calls the server and simply leaves the
			// local list unchanged.
			IPromise result = data.ServerAPI.DeletePrivateSetting(key);
			
			result.Done(() =>
			{
				privateSettings.Edit(settings =>
				{
					Delete(ref settings, key);
					return settings;
				});
			});

			return result;
		}

		public IPromise Delete(SettingSharedKey key)
		{
			return DeleteShared(key.ToString());
		}

		public IPromise DeleteShared(string key)
		{
			IPromise result = data.ServerAPI.DeleteSharedSetting(key);
			
			result.Done(() =>
			{
				sharedSettings.Edit(settings =>
				{
					Delete(ref settings, key);
					return settings;
				});
			});

			return result;
		}

		private static void Delete(ref KeyValuePairs keyValuePairs, string key)
		{
			// Backwards loop keeps the remaining indices valid while removing; all pairs with the
			// key are removed, so duplicates do not survive.
			for (int i = keyValuePairs.values.Count - 1; i >= 0; i--)
			{
				if (keyValuePairs.values[i].key == key)
				{
					keyValuePairs.values.RemoveAt(i);
				}
			}
		}

		private static void Set(ref KeyValuePairs keyValuePairs, string key, string value)
		{
			// Removing first leaves exactly one pair for the key. For example, setting "a" to 1
			// and then to 2 leaves a single "a" holding 2.
			Delete(ref keyValuePairs, key);

			keyValuePairs.values.Add(new KeyValuePairs.Pair(key, value));
		}
	}
}
