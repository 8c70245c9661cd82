/*
 * App-wide asset holding the version string, cache folder names, default avatar, a collection
 * limit and references to the input, scene, render and camera assets.
 */
using UnityEngine;

namespace IxvoNo.Configuration
{
	public class GlobalConfig : ScriptableObject
	{
		public string appVersion;
		
		public string typedCacheFolder = "TypedCache";
		public string customCacheFolder = "CustomCache";

		public Texture2D genericUserAvatar;
		public int maxElementsCountInCollectionWindow;

		public InputConfig input;
		public SceneConfig scene;
		public RenderConfig render;
		public CameraConfig camera;
	}
}
