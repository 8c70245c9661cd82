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
      float u = SafeUnclampedInverseLerp(editorUvRect.xMin, editorUvRect.xMax, uv.x);
      float v = SafeUnclampedInverseLerp(editorUvRect.yMin, editorUvRect.yMax, uv.y);

      return new Vector2(
        Mathf.LerpUnclamped(rawLocalBounds.xMin, rawLocalBounds.xMax, u),
        Mathf.LerpUnclamped(rawLocalBounds.yMin, rawLocalBounds.yMax, v));
    }

    /// <summary>A point of the local plane on the display: turned around the centre of the local bounds, then scaled to fit.</summary>
    private Vector2 RawLocalToDisplayLocal(Vector2 rawLocal)
    {
      Vector2 centered = rawLocal - rawDisplayBounds.center;

      return Rotate(centered, editorRotationDegrees) * displayScale;
    }

    /// <summary>The inverse of RawLocalToDisplayLocal.</summary>
    private Vector2 DisplayLocalToRawLocal(Vector2 displayLocal)
    {
      float scale = Mathf.Abs(displayScale) < 0.0001f ? 0.0001f : displayScale;
      Vector2 centered = Rotate(displayLocal / scale, -editorRotationDegrees);

      return centered + rawDisplayBounds.center;
    }

    /// <summary>The artboard point shown at a point of the local plane, through the triangle that holds it.</summary>
    private Vector2 UnprojectRawLocalToUv(Vector2 rawLocal, bool allowExtrapolate)
    {
      if (TryUnprojectRawLocalToUv(rawLocal, allowExtrapolate, out Vector2 uv)) return uv;

      // no triangle holds the point: the editable local bounds laid over the editable UV rectangle
      float u = SafeUnclampedInverseLerp(rawLocalBounds.xMin, rawLocalBounds.xMax, rawLocal.x);
      float v = SafeUnclampedInverseLerp(rawLocalBounds.yMin, rawLocalBounds.yMax, rawLocal.y);

      return new Vector2(
        Mathf.LerpUnclamped(editorUvRect.xMin, editorUvRect.xMax, u),
        Mathf.LerpUnclamped(editorUvRect.yMin, editorUvRect.yMax, v));
    }

    /// <summary>
    /// The artboard point for the pointer at a point of the local plane: the editable UV rectangle stretched over the
    /// four projected corners, so the mapping is smooth across triangle seams and goes on past the banner's edges.
    /// </summary>
    private Vector2 UnprojectRawLocalToInteractionUv(Vector2 rawLocal)
    {
      if (!TryInvertBilinear(rawLocal,
                             interactionRawBottomLeft,
                             interactionRawBottomRight,
                             interactionRawTopRight,
                             interactionRawTopLeft,
                             out Vector2 factor))
      {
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
