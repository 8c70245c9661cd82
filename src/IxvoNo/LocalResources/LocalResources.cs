/*
 * Loads Unity Resources assets by type and caches lookups that use the default path in a static
 * dictionary shared by every instance. The default path comes from a ResourcesPathAttribute or
 * from the type's full name. The prefab getters use the same loader and take the T component from
 * the loaded GameObject. GetInstance clones that prefab under a parent, or, when allowed, builds
 * an empty GameObject carrying T.
 */
using System.Collections.Generic;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common;
using IxvoNo.Interfaces;
using UnityEngine;

namespace IxvoNo.LocalResources
{
    public class LocalResources : MonoBehaviour, ILocalResources
    {
        /// <summary>
        /// Keyed by the requested type. Failed loads are stored as null too, so a missing resource
        /// is not loaded again and its error is logged only once.
        /// </summary>
        private static readonly Dictionary<System.Type, Object> resourcesCache = new Dictionary<System.Type, Object>();
        
        public T GetScriptableObject<T>(string customPath = null) where T : ScriptableObject
        {
            return GetAssetInternal<T>(true, customPath) as T;
        }

        public T GetPrefab<T>(bool required = true, string customPath = null) where T : UnityEngine.Component
        {
            return GetPrefabInternal<T>(required, customPath);
        }

        public T GetInstance<T>(Transform parent, bool autoCreateIfNoPrefab = false, string customPath = null) where T : UnityEngine.Component
        {
            // Passing the inverse of autoCreateIfNoPrefab means no error is logged when the
            // fallback creation is allowed.
            T prefab = GetPrefabInternal<T>(!autoCreateIfNoPrefab, customPath);
            
            if (prefab == null)
            {
                if (autoCreateIfNoPrefab)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    go.transform.SetParent(parent);
                    return go.AddComponent<T>();
                }
                return null;
            }
            return Object.Instantiate(prefab, parent);
        }

        private static T GetPrefabInternal<T>(bool required, string customPath = null) where T : Component
        {
            Object obj = GetAssetInternal<T>(required, customPath);
            if (obj == null)
            {
                return null;
            }
            // Returns null if the loaded GameObject has no T component.
            return ((GameObject) obj).GetComponent<T>();
        }
        
        protected static Object GetAssetInternal<T>(bool required, string customPath) where T : Object
        {
            System.Type type = typeof(T);
            // A custom path bypasses the cache for both reading and writing, so it never
            // overwrites the default-path entry for the type.
            if (string.IsNullOrEmpty(customPath) && resourcesCache.ContainsKey(type))
            {
                return resourcesCache[type];
            }
            
            string path = string.IsNullOrEmpty(customPath) ? GetPathFromType<T>() : customPath;
            Object resource = Resources.Load<Object>(path);
        
            if (resource == null)
            {
                if (required)
                {
                    LogHelper.Collector.LogError(null, $"Can't load resource '{path}'");
                }
            }
            
            if (string.IsNullOrEmpty(customPath))
            {
                resourcesCache[type] = resource;
            }
        
            return resource;
        }

        private static string GetPathFromType<T>()
        {
            ResourcesPathAttribute attribute = AttributeUtil.GetAttributeOfType<ResourcesPathAttribute, T>();
            if (attribute != null)
            {
                return attribute.resourcesPath;    
            }
            // For example, IxvoNo.UI.MainMenu becomes "UI/MainMenu".
            return typeof(T).FullName.Replace("BelnoMex.", "").Replace("IxvoNo.", "").Replace('.', '/');
        }
        
        private void OnDestroy()
        {
            // The cache is static, so destroying any one instance empties it for all of them.
            resourcesCache.Clear();
        }
    }
}
