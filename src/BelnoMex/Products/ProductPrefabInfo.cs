/*
 * Serializable record pairing a prefab's path with its id and name.
 */
using System;
using UnityEngine;

namespace BelnoMex.Products
{
	[Serializable]
	public struct PrefabInfo
	{
		public string prefabPath;
		public string id;
		public string name;
	}
}
