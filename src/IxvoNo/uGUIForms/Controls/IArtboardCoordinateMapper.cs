/*
 * Maps points between logical artboard coordinates, display-local coordinates under
 * ProjectionRoot, and screen coordinates through an event camera. It also exposes the artboard
 * size, the display and logical view bounds and the projection entry, and tests whether a logical
 * point is contained.
 */
using IxvoNo.DTS;
using IxvoNo.SceneControllers;
using UnityEngine;

namespace IxvoNo.uGUIForms.Controls
{
	public interface IArtboardCoordinateMapper
	{
		bool IsProjected { get; }

		RectTransform ProjectionRoot { get; }

		ArtboardSize ArtboardSize { get; }

		Rect DisplayBounds { get; }

		Rect LogicalViewBounds { get; }

		ArtboardProjectionData.Entry ProjectionEntry { get; }

		Vector2 LogicalToDisplayLocal(Vector2 logicalPoint);

		Vector2 DisplayLocalToLogical(Vector2 displayLocalPoint);

		Vector2 ScreenToLogical(Vector2 screenPoint, Camera eventCamera);

		Vector2 ScreenToInteractionLogical(Vector2 screenPoint, Camera eventCamera);

		Vector2 LogicalToScreen(Vector2 logicalPoint, Camera eventCamera);

		bool ContainsLogical(Vector2 logicalPoint);
	}
}
