/*
 * Reads an image file, decodes it into a texture and raises OnTextureDrop with it; a read or
 * decode failure is logged instead, and no event fires.
 */
using System;
using System.IO;

using UnityEngine;

using IxvoNo.Common;

namespace IxvoNo.InputManager
{
	public class ImageDropHandler : MonoBehaviour
	{
		public event Action<Texture2D> OnTextureDrop = t => { };

		private void LoadImageFromFile(string fileName)
		{
			try
			{
				Texture2D tex = new Texture2D(1, 1);
				if (!tex.LoadImage(File.ReadAllBytes(fileName)))
					throw new IOException("can't decode image: " + fileName);

				OnTextureDrop(tex);
			}
			catch (Exception e)
			{
				LogHelper.Collector.LogError(this, string.Format("can't read dropped image: {0}", e));
			}
		}
	}
}
