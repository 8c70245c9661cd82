/*
 * Composites artboard elements onto a new texture the size of the background and leaves the
 * background unchanged. Once sorts the elements and fetches all their textures in one request. It
 * then runs Draw for each element in order, so later elements cover earlier ones; Draw samples
 * each covered pixel and Blend mixes it in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using IxvoNo.DTS.Products;
using IxvoNo.Interfaces;
using UnityEngine;

namespace IxvoNo.CameraController
{
	/// <summary>
	/// Draws artboard elements over an image: each element's texture (from the images module) scaled to its size,
	/// turned by its rotation and centered at its position (in pixels from the image's center), by layer and order,
	/// blended by its alpha.
	/// </summary>
	public static class ImageCombiner
	{
		public static IPromise<Texture2D> Once(IData data, RenderConfig renderConfig, Texture2D background, IEnumerable<ArtboardElement> overlay)
		{
			// A null overlay draws nothing; ToList copies the sequence, so sorting never reorders
			// the caller's elements.
			var elements = overlay == null ? new List<ArtboardElement>() : overlay.ToList();
			elements.Sort();
			var result = Deferred<Texture2D>.GetFromPool();
			// The set drops repeated texture ids, and any element whose texture is not returned is
			// skipped below.
			data.Images.GetImages(new HashSet<Guid>(elements.Select(e => (Guid)e.textureId))).Done(images =>
			{
				var textures = images.ToDictionary(image => (Guid)image.id, image => image.Texture);
				var combined = new Texture2D(background.width, background.height, TextureFormat.RGBA32, false);
				var pixels = background.GetPixels32();
				foreach (var element in elements)
					if (textures.TryGetValue(element.textureId, out var texture))
						Draw(pixels, background.width, background.height, texture, element);
				combined.SetPixels32(pixels);
				combined.Apply();
				result.Resolve(combined);
			}).Fail(ex => result.Reject(ex));
			return result;
		}

		private static void Draw(Color32[] target, int width, int height, Texture2D texture, ArtboardElement element)
		{
			var source = texture.GetPixels32();
			var center = new Vector2(width * 0.5f + element.position.x, height * 0.5f + element.position.y);
			double angle = element.rotation * Math.PI / 180.0;
			float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
			// Half the diagonal bounds the element at any rotation: a 60×80 element gives radius
			// 50, a square reaching 50 pixels each way from the center, clamped to the image.
			float radius = element.size.magnitude * 0.5f;
			int xMin = Math.Max(0, (int)(center.x - radius)), xMax = Math.Min(width - 1, (int)(center.x + radius));
			int yMin = Math.Max(0, (int)(center.y - radius)), yMax = Math.Min(height - 1, (int)(center.y + radius));
			for (int y = yMin; y <= yMax; y++)
				for (int x = xMin; x <= xMax; x++)
				{
					float dx = x + 0.5f - center.x, dy = y + 0.5f - center.y;
					// Rotates the pixel-center offset by minus the rotation into the element's
					// frame, scaled so 0..1 spans it: unrotated, width 60, dx -30 gives u 0.
					float u = (dx * cos + dy * sin) / element.size.x + 0.5f;
					float v = (-dx * sin + dy * cos) / element.size.y + 0.5f;
					if (u < 0 || u >= 1 || v < 0 || v >= 1) continue;
					// Nearest-pixel sampling; v 0 is the texture's bottom row, matching the
					// target's bottom-up row order from GetPixels32.
					var pixel = source[(int)(v * texture.height) * texture.width + (int)(u * texture.width)];
					target[y * width + x] = Blend(target[y * width + x], pixel);
				}
		}

		private static Color32 Blend(Color32 under, Color32 over)
		{
			float a = over.a / 255f;
			// Alpha 128 red over opaque black gives a ≈ 0.502 and red 128; the result keeps the
			// larger alpha, 255.
			byte Mix(byte b, byte o) => (byte)Math.Round(o * a + b * (1 - a));
			return new Color32(Mix(under.r, over.r), Mix(under.g, over.g), Mix(under.b, over.b), (byte)Math.Max(under.a, over.a));
		}
	}
}
