/*
 * Fetches files by path and keeps one promise per path in memory. File bodies are cached on disk
 * under names built from the path. A request checks the memory map, then disk, then the server. A
 * server failure removes the map entry so a later call retries, and a success writes the body to
 * disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Interfaces;

namespace IxvoNo.Data.Modules
{
	public class Files : IFiles
	{
		private readonly Data                                         data;
		private readonly ILocalCacheCustom                            diskCache;
		private readonly Dictionary<string, IPromise<FileWrapper>> memoryCache = new Dictionary<string, IPromise<FileWrapper>>();

		public Files(Data data, ILocalCache localCache)
		{
			this.data = data;
			diskCache = localCache.Custom;
		}

		public IPromise<FileWrapper> Get(string filePathAndName)
		{
			IPromise<FileWrapper> resultPromise;

			// retriev from memory if possible
			if (memoryCache.TryGetValue(filePathAndName, out resultPromise))
				return resultPromise;

			// retriev from disk if possible
			string cacheFileName = GetFileNameFromPath(filePathAndName);
			if (diskCache.TryLoad(cacheFileName, out byte[] fileBody))
			{
				resultPromise = Deferred<FileWrapper>.Resolved(FileWrapper.FromFullPath(filePathAndName, fileBody));
				memoryCache.Add(filePathAndName, resultPromise);
				return resultPromise;
			}

			// retriev from server
			resultPromise = data.ServerAPI.GetFile(filePathAndName);
			// Stored before the request completes, so concurrent callers for the same path share
			// one request.
			memoryCache.Add(filePathAndName, resultPromise);
			resultPromise.Fail(error => { memoryCache.Remove(filePathAndName); });

			// save result
			resultPromise.Done(file => { diskCache.Save(cacheFileName, file.Body); });

			return resultPromise;
		}

		/// <summary>
		/// Keeps ASCII letters and digits and escapes every other char as '_' plus four hex digits,
		/// so distinct paths give distinct names; for example, "a/b.png" becomes
		/// "file_a_002fb_002epng.dat".
		/// </summary>
		private static string GetFileNameFromPath(string filePathAndName)
		{
			var name = new StringBuilder("file_");
			foreach (char c in filePathAndName)
			{
				if (c < 128 && char.IsLetterOrDigit(c))
					name.Append(c);
				else
					name.Append('_').Append(((int)c).ToString("x4"));
			}
			return name.Append(".dat").ToString();
		}
	}
}
