/*
 * Wraps System.IO file access for the caches, either as JSON through Unity's JsonUtility or as raw
 * bytes, always addressed by full path. Loads report failure instead of throwing, while saves and
 * deletes let IO exceptions reach the caller.
 */
using UnityEngine;
using System;
using System.IO;
using IxvoNo.Common.LogHelper;


namespace IxvoNo.LocalCache
{
	public static class DiskIO
	{
		public static bool TryLoadFromDisk<T>(string fullPath, out T result)
		{
			// A missing file, or any read or parse exception, yields false and default; exceptions
			// are logged through Collector.
			if (File.Exists(fullPath))
				try
				{
					result = JsonUtility.FromJson<T>(File.ReadAllText(fullPath));
					return true;
				}
				catch (Exception ex) { Collector.LogException(ex); }
			result = default(T);
			return false;
		}


		public static bool TryLoadFromDiskBinary(string fullPath, out byte[] body)
		{
			if (File.Exists(fullPath))
				try
				{
					body = File.ReadAllBytes(fullPath);
					return true;
				}
				catch (Exception ex) { Collector.LogException(ex); }
			body = null;
			return false;
		}




		public static void SaveToDisk<T>(string fullPath, T cacheData)
		{
			if (File.Exists(fullPath)) File.Delete(fullPath);
			
			
			// JSON is indented only when running in the editor; builds write compact text.
			var prettyPrint = UnityEngine.Application.isEditor;
			var json = JsonUtility.ToJson(cacheData, prettyPrint);
			File.WriteAllText(fullPath, json);
		}


		
		public static void SaveToDiskBinary(string fullPath, byte [] body)
		{
			if (File.Exists(fullPath)) File.Delete(fullPath);		
					
			File.WriteAllBytes(fullPath, body);
		}



		public static bool Exists(string fullPath) => File.Exists(fullPath);



		public static void DeleteFromDisk(string fullPath)
		{
			if (File.Exists(fullPath)) File.Delete(fullPath);
		}
	}
}
