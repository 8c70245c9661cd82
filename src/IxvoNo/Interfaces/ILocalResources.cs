/*
 * Loads ScriptableObjects and component prefabs, or instantiates them under a parent, with
 * optional custom paths. By default a prefab is required and no instance is auto-created without
 * one.
 */
using UnityEngine;

namespace IxvoNo.Interfaces {

	public interface ILocalResources {

		T GetScriptableObject<T> (string customPath = null) where T : ScriptableObject;

		T GetPrefab<T> (bool required = true, string customPath = null) where T : Component;
		T GetInstance<T> (Transform parent, bool autoCreateIfNoPrefab = false, string customPath = null) where T : Component;

	}

}
