/*
 * Local cache set up from GlobalConfig. It offers storage keyed by type, storage keyed by file
 * name, and factories for smart caches stored as JSON or through binary converters the caller
 * supplies.
 */
using System;
using IxvoNo.Common.Serialization;
using IxvoNo.Configuration;

namespace IxvoNo.Interfaces {

	public interface ILocalCache {

		void Init (GlobalConfig globalConfig);

		ILocalCacheTyped Typed { get; }
		ILocalCacheCustom Custom { get; }

		ISmartCacheSingle<T> CreateSmartCacheSingleJson<T> (string fileName);
		ISmartCacheMulti<T> CreateSmartCacheMultiJson<T> (string fileNamePattern);
		/// <summary>
		/// The binary factories need both directions: toBin turns T into bytes and fromBin restores
		/// it. The two must be inverses for data to round-trip.
		/// </summary>
		ISmartCacheSingle<T> CreateSmartCacheSingleBinary<T> (string fileName, Func<T, byte[]> toBin, Func<byte[], T> fromBin);
		ISmartCacheMulti<T> CreateSmartCacheMultiBinary<T> (string fileNamePattern, Func<T, byte[]> toBin, Func<byte[], T> fromBin);

	}

	public interface ILocalCacheCustom {

		bool TryLoad (string fileName, out byte[] data);
		void Save (string fileName, byte[] data);

		bool TryLoad<T> (string fileName, out T data);
		void Save<T> (string fileName, T data);

		bool Exists (string fileName);
		void Delete (string fileName);

	}

	/// <summary>
	/// Typed members take no file name, so the type T alone selects the entry, and T must be a
	/// reference type.
	/// </summary>
	public interface ILocalCacheTyped {

		bool TryLoad<T> (out T data) where T : class;
		void Save<T> (T data) where T : class;
		bool Exists<T> () where T : class;
		void Update<T> (Func<T, T> updateCommand) where T : class;
		void Delete<T> () where T : class;

	}

}
