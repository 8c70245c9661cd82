/*
 * Points a RawImage at a texture, either the whole texture or only the part a sprite covers, by
 * setting uvRect in fractions of the texture size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityExtensions.Extensions
{
	public static class RawImageExtensions
	{
		/// <summary>Shows the whole texture.</summary>
		public static void SetTexture(this RawImage rawImage, Texture texture)
		{
			rawImage.texture = texture;
			// Resets the rect that SetSprite may have narrowed.
			rawImage.uvRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
		}

		/// <summary>Shows the sprite: its texture, cut to the sprite's part of it.</summary>
		public static void SetSprite(this RawImage rawImage, Sprite sprite)
		{
			if (sprite == null || sprite.texture == null)
			{
				rawImage.SetTexture(null);
				return;
			}

			Texture2D texture = sprite.texture;
			Rect spriteRect = sprite.rect;

			rawImage.texture = texture;
			// For a sprite at x 64, y 0, 64 by 32 in a 256 by 128 texture, the rect is (0.25, 0,
			// 0.25, 0.25).
			rawImage.uvRect = new Rect(
				spriteRect.x / texture.width,
				spriteRect.y / texture.height,
				spriteRect.width / texture.width,
				spriteRect.height / texture.height);
		}
	}
}
