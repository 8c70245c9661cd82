using UnityEngine;
using IxvoNo.SceneControllers;

namespace IxvoNo.uGUIForms.Controls
{
  // The conversions between the artboard's UV space, the banner's flat local plane ("raw local") and the editor's
  // display space (the raw plane turned by the editor rotation around the centre of its bounds and fitted into the view).
  public sealed partial class ProjectedArtboardCoordinateMapper
  {
    /// <summary>The point of the banner's local plane that shows the artboard point uv.</summary>
    private Vector2 ProjectUvToRawLocal(Vector2 uv, bool allowExtrapolate)
    {
      if (TryProjectUvToRawLocal(uv, allowExtrapolate, out Vector2 rawLocal)) return rawLocal;

      // no triangle holds the point: the editable UV rectangle laid over the editable local bounds
      return RemapUnclamped(editorUvRect, rawLocalBounds, uv);
    }

    /// <summary>The point at the same place in the rectangle `to` as `point` is in `from`, also outside them.</summary>
    private static Vector2 RemapUnclamped(Rect from, Rect to, Vector2 point)
    {
      // For example, from x 0..1 onto -50..50: point.x 0.25 gives -25, and point.x 1.5 gives 100.
      return new Vector2(
        Mathf.LerpUnclamped(to.xMin, to.xMax, SafeUnclampedInverseLerp(from.xMin, from.xMax, point.x)),
        Mathf.LerpUnclamped(to.yMin, to.yMax, SafeUnclampedInverseLerp(from.yMin, from.yMax, point.y)));
    }

    /// <summary>A point of the local plane on the display: turned around the centre of the local bounds, then scaled to fit.</summary>
    private Vector2 RawLocalToDisplayLocal(Vector2 rawLocal)
    {
      // The centre of rawDisplayBounds is the pivot for rotation and scale, and it maps to display
      // origin 0,0.
      Vector2 centered = rawLocal - rawDisplayBounds.center;

      return Rotate(centered, editorRotationDegrees) * displayScale;
    }

    /// <summary>The inverse of RawLocalToDisplayLocal.</summary>
    private Vector2 DisplayLocalToRawLocal(Vector2 displayLocal)
    {
      // Scales under 0.0001 in magnitude divide by 0.0001 instead, so the result stays finite.
      float scale = Mathf.Abs(displayScale) < 0.0001f ? 0.0001f : displayScale;
      // The forward steps are undone in reverse order: unscale, rotate back, then restore the
      // centre.
      Vector2 centered = Rotate(displayLocal / scale, -editorRotationDegrees);

      return centered + rawDisplayBounds.center;
    }

    /// <summary>The artboard point shown at a point of the local plane, through the triangle that holds it.</summary>
    private Vector2 UnprojectRawLocalToUv(Vector2 rawLocal, bool allowExtrapolate)
    {
      if (TryUnprojectRawLocalToUv(rawLocal, allowExtrapolate, out Vector2 uv)) return uv;

      // no triangle holds the point: the editable local bounds laid over the editable UV rectangle
      return RemapUnclamped(rawLocalBounds, editorUvRect, rawLocal);
    }

    /// <summary>
    /// The artboard point for the pointer at a point of the local plane: the editable UV rectangle stretched over the
    /// four projected corners, so the mapping is smooth across triangle seams and goes on past the banner's edges.
    /// </summary>
    private Vector2 UnprojectRawLocalToInteractionUv(Vector2 rawLocal)
    {
      // Factor 0,0 is the bottom-left corner and 1,1 the top-right corner. Values outside 0..1
      // extrapolate past the edges.
      if (!TryInvertBilinear(rawLocal,
                             interactionRawBottomLeft,
                             interactionRawBottomRight,
                             interactionRawTopRight,
                             interactionRawTopLeft,
                             out Vector2 factor))
      {
        // If the bilinear inversion fails, the triangle mapping is used with extrapolation
        // allowed.
        return UnprojectRawLocalToUv(rawLocal, true);
      }

      return new Vector2(
        Mathf.LerpUnclamped(editorUvRect.xMin, editorUvRect.xMax, factor.x),
        Mathf.LerpUnclamped(editorUvRect.yMin, editorUvRect.yMax, factor.y));
    }

    private bool TryUnprojectRawLocalToUv(Vector2 rawLocal, bool allowExtrapolate, out Vector2 uv)
    {
      return TryMapThroughTriangles(rawLocal, false, allowExtrapolate, out uv);
    }
  }
}
