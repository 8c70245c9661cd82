/*
 * Scene asset holding only the selection material reference.
 */
using UnityEngine;

namespace IxvoNo.Configuration
{
	public class SceneConfig : ScriptableObject
	{
		public Material selectionMaterial;
	}
}
