/*
 * Asset holding artboard draw, clear and transparent materials, the editor frame texture, and a
 * texture name for the draw material.
 */
using System;
using UnityEngine;

namespace IxvoNo.Configuration
{
	[Serializable]
	public class RenderConfig : ScriptableObject
	{
		public Material drawArtboardMaterial;
		public Material clearArtboardMaterial;
		public Texture2D artboardEditorFrame;

		public Material artboardUnlitTransparentMaterial;

		public string drawArtboardMaterialTexName = "_ElementTex";
	}
}
