/*
 * A MonoBehaviour that owns one typed and one custom disk cache and hands out smart caches built
 * over the custom one. Init must run before the properties or factories are used, because both
 * caches are created only there and each factory passes Custom into its smart cache. Every factory
 * call returns a new instance, so two smart caches for the same file keep separate memory copies.
 */
using System;
using UnityEngine;
using IxvoNo.Interfaces;
using IxvoNo.Configuration;


namespace IxvoNo.LocalCache
{
	public class LocalCache : MonoBehaviour, ILocalCache
	{
        DiskCacheTyped typed;
        DiskCacheCustom custom;
        
        
        public ILocalCacheTyped Typed => typed;
        public ILocalCacheCustom Custom => custom;




        public void Init(GlobalConfig globalConfig)
        {            
			typed = new DiskCacheTyped(globalConfig);
			custom = new DiskCacheCustom(globalConfig);
        }		

        public ISmartCacheSingle<T> CreateSmartCacheSingleJson<T>(string fileName)
        {
			IosAotDefense<T>();
			return new SmartCacheSingleJson<T>(Custom, fileName); 
        }




        public ISmartCacheMulti<T> CreateSmartCacheMultiJson<T>(string fileNamePattern)
        {
			IosAotDefense<T>();
			return new SmartCacheMultiJson<T>(Custom, fileNamePattern);
        }         




        public ISmartCacheSingle<T> CreateSmartCacheSingleBinary<T>(string fileName, Func<T, byte[]> toBin, Func<byte[], T> fromBin)
        {
			IosAotDefense<T>();
			return new SmartCacheSingleBinary<T>(Custom, fileName, toBin, fromBin); 
        }




        public ISmartCacheMulti<T> CreateSmartCacheMultiBinary<T>(string fileNamePattern, Func<T, byte[]> toBin, Func<byte[], T> fromBin)
        {
			IosAotDefense<T>();
			return new SmartCacheMultiBinary<T>(Custom, fileNamePattern, toBin, fromBin);
        }


		//////////////////////////////////////////////////////////
		////
		////	PRIVATE SECTION
		///
		//


		private void IosAotDefense<T>()
		{
			// When the platform equals this fixed value, a generic Save and TryLoad of T run with
			// an empty file name, which DiskCacheCustom resolves to the cache folder path.
			if (Application.platform == (RuntimePlatform)(-42))
			{
				Custom.Save<T>("", default(T));
				Custom.TryLoad<T>("", out var tmp);
			}
		}
	}
}
