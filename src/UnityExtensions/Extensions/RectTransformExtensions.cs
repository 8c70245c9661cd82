using IxvoNo.Data;
using IxvoNo.uGUIForms;
using UnityEngine;

namespace UnityExtensions.Extensions
{
	public static class RectTransformExtensions
	{
		/// <summary>
		/// Pins the rect to a corner, an edge's middle or the centre of its parent: anchors and pivot go to that point and
		/// the rect is moved `offset` units inwards from it. Hidden deactivates the rect's object.
		/// </summary>
		public static void SetAnchor(this RectTransform rectTransform, Anchor anchor, float offset)
		{
			// Only Hidden touches the active state. Other anchors do not activate the object
			// again.
			if (anchor == Anchor.Hidden)
			{
				rectTransform.gameObject.SetActive(false);
				return;
			}

			Vector2 anchorPoint = GetAnchorPoint(anchor);
			rectTransform.anchorMin = anchorPoint;
			rectTransform.anchorMax = anchorPoint;
			// The pivot sits on the same point, so the offset is measured from the rect's own
			// corner or edge, not from its centre.
			rectTransform.pivot = anchorPoint;

			// -1, 0 or 1 on each axis: the way from the anchor point towards the parent's centre
			Vector2 inwards = (new Vector2(0.5f, 0.5f) - anchorPoint) * 2.0f;
			// Example: UpperRight (1, 1) gives inwards (-1, -1); with offset 10 that is (-10,
			// -10). At MiddleCenter inwards is zero, so the offset has no effect.
			Vector2 position = inwards * offset;

			// right of the main menu button, which sits in the upper left corner with the same offset
			if (anchor == Anchor.UpperLeftNextToMainMenuButton)
				position.x += Defaults.MainMenuButtonHorizontalSize + offset;

			rectTransform.anchoredPosition = position;
		}

		/// <summary>The rect on the screen, in pixels: its centre's screen point and its (unrotated) screen size.</summary>
		public static Rect GetScreenRect(this RectTransform rectTransform)
		{
			// Sizes are taken between transformed edge midpoints, so a rotated or scaled rect
			// gives its own side lengths, not those of its bounding box.
			Camera camera = GetCanvasCamera(rectTransform);
			Rect localRect = rectTransform.rect;

			Vector2 center = LocalToScreenPoint(rectTransform, camera, localRect.center);
			float width = (LocalToScreenPoint(rectTransform, camera, new Vector2(localRect.xMax, localRect.center.y))
			               - LocalToScreenPoint(rectTransform, camera, new Vector2(localRect.xMin, localRect.center.y))).magnitude;
			float height = (LocalToScreenPoint(rectTransform, camera, new Vector2(localRect.center.x, localRect.yMax))
			                - LocalToScreenPoint(rectTransform, camera, new Vector2(localRect.center.x, localRect.yMin))).magnitude;

			Vector2 size = new Vector2(width, height);
			// Rect starts from the lower-left corner, so the centre is moved back by half the
			// size.
			return new Rect(center - size * 0.5f, size);
		}

		/// <summary>The screen rect as fractions of the screen's width and height.</summary>
		public static Rect GetScreenRectNormalized(this RectTransform rectTransform)
		{
			Rect screenRect = rectTransform.GetScreenRect();
			// The result is in 0..1 while the rect lies on the screen; parts off the screen go
			// outside that range.
			return new Rect(
				screenRect.x / Screen.width,
				screenRect.y / Screen.height,
				screenRect.width / Screen.width,
				screenRect.height / Screen.height);
		}

		private static Vector2 GetAnchorPoint(Anchor anchor)
		{
			switch (anchor)
			{
				case Anchor.UpperLeft:
				// Same corner as UpperLeft. SetAnchor adds the sideways shift.
				case Anchor.UpperLeftNextToMainMenuButton:
					return new Vector2(0.0f, 1.0f);
				case Anchor.UpperCenter:
					return new Vector2(0.5f, 1.0f);
				case Anchor.UpperRight:
					return new Vector2(1.0f, 1.0f);
				case Anchor.MiddleLeft:
					return new Vector2(0.0f, 0.5f);
				case Anchor.MiddleCenter:
					return new Vector2(0.5f, 0.5f);
				case Anchor.MiddleRight:
					return new Vector2(1.0f, 0.5f);
				case Anchor.LowerLeft:
					return new Vector2(0.0f, 0.0f);
				case Anchor.LowerCenter:
					return new Vector2(0.5f, 0.0f);
				case Anchor.LowerRight:
					return new Vector2(1.0f, 0.0f);
				default:
					// Hidden returns in SetAnchor before reaching this.
					throw new System.ArgumentOutOfRangeException(nameof(anchor), anchor, "no anchor point for this anchor");
			}
		}

		private static Vector2 LocalToScreenPoint(RectTransform rectTransform, Camera camera, Vector2 localPoint)
		{
			return RectTransformUtility.WorldToScreenPoint(camera, rectTransform.TransformPoint(localPoint));
		}

		/// <summary>The camera the rect is drawn with: none for an overlay canvas (there screen points are world points).</summary>
		private static Camera GetCanvasCamera(RectTransform rectTransform)
		{
			Canvas rootCanvas = null;
			// The walk goes all the way up, so the outermost canvas wins; nested canvases follow
			// the root's render mode.
			for (Transform current = rectTransform; current != null; current = current.parent)
			{
				Canvas canvas = current.GetComponent<Canvas>();
				if (canvas != null)
					rootCanvas = canvas;
			}

			// Without any canvas, null is returned as for an overlay.
			if (rootCanvas == null || rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
				return null;

			return rootCanvas.worldCamera;
		}
	}
}
