/*
 * Converts points between four spaces: logical artboard coordinates centred on the full image, UV
 * over the full image, the raw local space of a projected triangle mesh, and a display space
 * fitted under a RectTransform. The constructor does all the work once: it caches the triangles,
 * keeps the largest UV-connected island as the interaction mesh, resolves UV rects and bounds with
 * fallbacks, fits the rotated display bounds into a container, and builds outline segments. After
 * that every field is readonly. Conversions chain logical to UV to raw local to display local and
 * back, and screen points enter or leave through RectTransformUtility and the projection root.
 */
using System.Collections.Generic;
using UnityEngine;
using IxvoNo.DTS;
using IxvoNo.SceneControllers;

namespace IxvoNo.uGUIForms.Controls
{
  public sealed partial class ProjectedArtboardCoordinateMapper : IArtboardCoordinateMapper
  {
    /// <summary>
    /// An undirected line from a to b, used for mesh outlines in display space or in UV space.
    /// </summary>
    public struct BoundarySegment
    {
      public Vector2 a;
      public Vector2 b;

      public BoundarySegment(Vector2 a, Vector2 b )
      {
        this.a = a;
        this.b = b;
      }
    }

    /// <summary>
    /// A source triangle paired with values worked out once in BuildVisualTriangles: its UV
    /// bounding rect for overlap tests and the unsigned area of its local-space triangle for
    /// ranking islands.
    /// </summary>
    public sealed class CachedTriangle
    {
      public ArtboardProjectionData.Triangle triangle;
      public Rect uvBounds;
      public float localArea;
    }

    /// <summary>
    /// Counts how many triangles contain one edge; a count of 1 marks an outer edge, and an edge
    /// shared by two triangles reaches 2.
    /// </summary>
    private class BoundaryEdge
    {
      public Vector2 a;
      public Vector2 b;
      public int count;
    }

    private readonly RectTransform        projectionRoot;
    private readonly ArtboardSize         artboardSize;
    private readonly ArtboardProjectionData.Entry entry;
    /// <summary>
    /// Every triangle of the entry, in source order. interactionTriangles holds only the largest UV
    /// island, and all point mapping through triangles runs on that subset.
    /// </summary>
    private readonly CachedTriangle[] visualTriangles;
    private readonly ArtboardProjectionData.Triangle[] interactionTriangles;
    /// <summary>
    /// Outer edges of the visual mesh already converted to display-local space; uvBoundarySegments
    /// holds the same edges in UV space, and guideUvBoundarySegments holds their convex hull, or
    /// the raw UV edges when no hull forms.
    /// </summary>
    private readonly BoundarySegment[] boundarySegments;
    private readonly BoundarySegment[] uvBoundarySegments;
    private readonly BoundarySegment[] guideUvBoundarySegments;
    private readonly Rect            rawLocalBounds;
    private readonly Vector2         interactionRawBottomLeft;
    private readonly Vector2         interactionRawBottomRight;
    private readonly Vector2         interactionRawTopRight;
    private readonly Vector2         interactionRawTopLeft;
    private readonly Rect            rawDisplayBounds;
    private readonly Rect            displayBounds;
    private readonly Rect            logicalViewBounds;
    private readonly Rect            fullBleedLogicalBounds;
    private readonly Rect            editorUvRect;
    private readonly Rect            visualUvRect;
    /// <summary>
    /// Uniform scale that fits the rotated raw display bounds inside the fit rect; used to build
    /// displayBounds.
    /// </summary>
    private readonly float           displayScale;
    private readonly float           editorRotationDegrees;
    private readonly bool            usesArtboardViewableArea;

    public bool IsProjected => true;
    public RectTransform ProjectionRoot => projectionRoot;
    public ArtboardSize ArtboardSize => artboardSize;
    public Rect DisplayBounds => displayBounds;
    public Rect LogicalViewBounds => logicalViewBounds;
    public ArtboardProjectionData.Entry ProjectionEntry => entry;
    public Rect EditorUvRect => editorUvRect;
    public Rect VisualUvRect => visualUvRect;
    public Rect FullBleedLogicalBounds => fullBleedLogicalBounds;
    public CachedTriangle[] VisualTriangles => visualTriangles;
    public BoundarySegment[] BoundarySegments => boundarySegments;
    public BoundarySegment[] UvBoundarySegments => uvBoundarySegments;
    public BoundarySegment[] GuideUvBoundarySegments => guideUvBoundarySegments;
    public bool UsesArtboardViewableArea => usesArtboardViewableArea;

    /// <summary>
    /// The order of the steps matters. visualTriangles must exist before the interaction island is
    /// chosen from them, and that island supplies the fallback UV rect and local bounds.
    /// editorUvRect must be assigned before its four corners are projected. The outline segments
    /// come last because BuildBoundarySegments converts through the instance method
    /// RawLocalToDisplayLocal after every display field is set.
    /// </summary>
    public ProjectedArtboardCoordinateMapper(RectTransform projectionRoot, RectTransform fitContainer, ArtboardSize artboardSize,
                                             ArtboardProjectionData.Entry entry)
    {
      this.projectionRoot = projectionRoot;
      this.artboardSize = artboardSize;
      this.entry = entry;
      visualTriangles = BuildVisualTriangles(entry.triangles);
      interactionTriangles = BuildInteractionTriangles(visualTriangles);
      // An entry rect with zero or negative width or height counts as unset, so the UV and local
      // bounds of the interaction triangles are used instead.
      Rect entryInteractionUvRect = IsUsableRect(entry.interactionUvRect)
        ? entry.interactionUvRect
        : BuildUvRect(interactionTriangles);
      Rect entryInteractionBounds = IsUsableRect(entry.interactionLocalBounds)
        ? entry.interactionLocalBounds
        : BuildLocalBounds(interactionTriangles);

      rawLocalBounds = entryInteractionBounds;
      usesArtboardViewableArea = false;
      editorUvRect = entryInteractionUvRect;
      visualUvRect = IsUsableRect(entry.uvRect)
        ? entry.uvRect
        : entryInteractionUvRect;
      // The same UV-to-logical scaling is applied twice: the interaction UV rect gives the
      // editable view, and the visual UV rect, which may be larger, gives the full-bleed bounds.
      logicalViewBounds = BuildLogicalViewBounds(artboardSize, entryInteractionUvRect);
      fullBleedLogicalBounds = BuildLogicalViewBounds(artboardSize, visualUvRect);
      rawDisplayBounds = entry.localBounds;
      interactionRawBottomLeft = ProjectInteractionCorner(new Vector2(editorUvRect.xMin, editorUvRect.yMin));
      interactionRawBottomRight = ProjectInteractionCorner(new Vector2(editorUvRect.xMax, editorUvRect.yMin));
      interactionRawTopRight = ProjectInteractionCorner(new Vector2(editorUvRect.xMax, editorUvRect.yMax));
      interactionRawTopLeft = ProjectInteractionCorner(new Vector2(editorUvRect.xMin, editorUvRect.yMax));
      editorRotationDegrees = entry.editorRotationDegrees;

      // Example: a fit rect of 800x600 and rotated bounds of 400x200 give sx = 2 and sy = 3, so
      // the smaller value, 2, is used and the whole rotated mesh fits. The 0.0001 floor keeps
      // zero-sized bounds from dividing by zero.
      Rect fitRect = fitContainer != null ? fitContainer.rect : projectionRoot.rect;
      Rect rotatedBounds = BuildRotatedBounds(rawDisplayBounds, editorRotationDegrees);
      float sx = Mathf.Abs(fitRect.width) / Mathf.Max(0.0001f, rotatedBounds.width);
      float sy = Mathf.Abs(fitRect.height) / Mathf.Max(0.0001f, rotatedBounds.height);

      displayScale = Mathf.Min(sx, sy);
      displayBounds = new Rect(rotatedBounds.position * displayScale, rotatedBounds.size * displayScale);
      boundarySegments = BuildBoundarySegments(visualTriangles);
      uvBoundarySegments = BuildUvBoundarySegments(visualTriangles);
      guideUvBoundarySegments = BuildGuideUvBoundarySegments(uvBoundarySegments);
    }

    /// <summary>
    /// Forward chain: logical to UV, then to raw mesh space with extrapolation allowed, so points
    /// outside the mesh still map, then to display space.
    /// </summary>
    public Vector2 LogicalToDisplayLocal(Vector2 logicalPoint)
    {
      Vector2 uv = LogicalToUv(logicalPoint);
      Vector2 rawLocal = ProjectUvToRawLocal(uv, true);

      return RawLocalToDisplayLocal(rawLocal);
    }

    /// <summary>
    /// Reverse chain of LogicalToDisplayLocal; UnprojectRawLocalToUv is called with extrapolation
    /// allowed.
    /// </summary>
    public Vector2 DisplayLocalToLogical(Vector2 displayLocalPoint)
    {
      Vector2 rawLocal = DisplayLocalToRawLocal(displayLocalPoint);
      Vector2 uv = UnprojectRawLocalToUv(rawLocal, true);

      return UvToLogical(uv);
    }

    public Vector2 ScreenToLogical(Vector2 screenPoint, Camera eventCamera)
    {
      // The point is taken relative to projectionRoot, the same space that LogicalToScreen
      // transforms out of.
      RectTransformUtility.ScreenPointToLocalPointInRectangle(projectionRoot, screenPoint, eventCamera, out Vector2 local);

      return DisplayLocalToLogical(local);
    }

    /// <summary>
    /// Differs from ScreenToLogical only in the UV step, which goes through
    /// UnprojectRawLocalToInteractionUv.
    /// </summary>
    public Vector2 ScreenToInteractionLogical(Vector2 screenPoint, Camera eventCamera)
    {
      RectTransformUtility.ScreenPointToLocalPointInRectangle(projectionRoot, screenPoint, eventCamera, out Vector2 local);

      return DisplayLocalToInteractionLogical(local);
    }

    public Vector2 LogicalToScreen(Vector2 logicalPoint, Camera eventCamera)
    {
      // Display-local to world through projectionRoot, then world to screen for the given camera.
      Vector3 world = projectionRoot.TransformPoint(LogicalToDisplayLocal(logicalPoint));

      return RectTransformUtility.WorldToScreenPoint(eventCamera, world);
    }

    /// <summary>
    /// The point must pass two checks: it must lie in logicalViewBounds with a 0.0001 tolerance in
    /// logical units, and its UV must lie in editorUvRect with the same tolerance in UV units.
    /// </summary>
    public bool ContainsLogical(Vector2 logicalPoint)
    {
      if (!ContainsInclusive(logicalViewBounds, logicalPoint)) return false;

      Vector2 uv = LogicalToUv(logicalPoint);

      return ContainsInclusive(editorUvRect, uv);
    }

    public Vector2 ProjectUvToDisplayLocal(Vector2 uv, bool allowExtrapolate)
    {
      Vector2 rawLocal = ProjectUvToRawLocal(uv, allowExtrapolate);

      return RawLocalToDisplayLocal(rawLocal);
    }

    /// <summary>
    /// Maps through one given triangle with no inside test, so a UV outside it extrapolates along
    /// the triangle's plane. It returns false only for a null triangle or one whose UVs are
    /// degenerate.
    /// </summary>
    public bool TryProjectTriangleUvToDisplayLocal(ArtboardProjectionData.Triangle triangle, Vector2 uv, out Vector2 displayLocal)
    {
      displayLocal = default;

      if (triangle == null ||
          !TryGetBarycentric(
            uv,
            triangle.uv0,
            triangle.uv1,
            triangle.uv2,
            out Vector3 barycentric))
      {
        return false;
      }

      Vector2 rawLocal = Interpolate(
        triangle.local0,
        triangle.local1,
        triangle.local2,
        barycentric);

      displayLocal = RawLocalToDisplayLocal(rawLocal);

      return true;
    }

    public Vector2 ProjectTriangleLocalToDisplayLocal(Vector2 rawLocal)
    {
      return RawLocalToDisplayLocal(rawLocal);
    }

    /// <summary>
    /// Logical (0,0) is the centre of the full image. Example: with a 2000x1000 image, (-1000, 0)
    /// gives u = 0 and v = 0.5. The divisor is at least 1, so a zero-sized image cannot divide by
    /// zero.
    /// </summary>
    private Vector2 LogicalToUv(Vector2 logicalPoint)
    {
      Vector2 fullSize = artboardSize.FullImageResolution;
      float u = (logicalPoint.x + fullSize.x * 0.5f) / Mathf.Max(1f, fullSize.x);
      float v = (logicalPoint.y + fullSize.y * 0.5f) / Mathf.Max(1f, fullSize.y);

      return new Vector2(u, v);
    }

    /// <summary>
    /// Exact inverse of LogicalToUv for any non-zero image size.
    /// </summary>
    private Vector2 UvToLogical(Vector2 uv)
    {
      Vector2 fullSize = artboardSize.FullImageResolution;
      float x = uv.x * fullSize.x - fullSize.x * 0.5f;
      float y = uv.y * fullSize.y - fullSize.y * 0.5f;

      return new Vector2(x, y);
    }

    private Vector2 DisplayLocalToInteractionLogical(Vector2 displayLocalPoint)
    {
      Vector2 rawLocal = DisplayLocalToRawLocal(displayLocalPoint);
      Vector2 uv = UnprojectRawLocalToInteractionUv(rawLocal);

      return UvToLogical(uv);
    }

    private Vector2 ProjectInteractionCorner(Vector2 uv)
    {
      return ProjectUvToRawLocal(uv, true);
    }

    private bool TryProjectUvToRawLocal(Vector2 uv, bool allowExtrapolate, out Vector2 rawLocal)
    {
      return TryMapThroughTriangles(uv, true, allowExtrapolate, out rawLocal);
    }

    /// <summary>
    /// Maps a point through the interaction triangles: from UV to raw local space (fromUv), or back. The triangle that holds
    /// the point decides; with allowExtrapolate, the triangle whose centre is nearest extrapolates.
    /// </summary>
    private bool TryMapThroughTriangles(Vector2 point, bool fromUv, bool allowExtrapolate, out Vector2 mapped)
    {
      // With no interaction triangles nothing can be mapped, and mapped stays default.
      mapped = default;

      ArtboardProjectionData.Triangle[] triangles = interactionTriangles;
      if (triangles == null || triangles.Length == 0) return false;

      float bestScore = float.MaxValue;
      ArtboardProjectionData.Triangle bestTriangle = null;
      Vector3 bestBarycentric = default;

      // The first triangle in array order that contains the point wins. Triangles whose source
      // corners are degenerate are skipped entirely, so they are never used for extrapolation
      // either.
      for (int i = 0; i < triangles.Length; i++)
      {
        ArtboardProjectionData.Triangle t = triangles[i];
        Vector2 from0 = fromUv ? t.uv0 : t.local0, from1 = fromUv ? t.uv1 : t.local1, from2 = fromUv ? t.uv2 : t.local2;

        if (!TryGetBarycentric(point, from0, from1, from2, out Vector3 bary)) continue;

        if (IsInsideBarycentric(bary))
        {
          mapped = InterpolateTo(t, fromUv, bary);
          return true;
        }

        // For a point outside every triangle, the candidate is the triangle whose source-space
        // centroid is nearest by squared distance. Its barycentric weights, some of them negative,
        // then extrapolate linearly past its edges.
        if (allowExtrapolate)
        {
          Vector2 triCenter = (from0 + from1 + from2) / 3f;
          float score = (point - triCenter).sqrMagnitude;

          if (score < bestScore)
          {
            bestScore = score;
            bestTriangle = t;
            bestBarycentric = bary;
          }
        }
      }

      if (allowExtrapolate && bestTriangle != null)
      {
        mapped = InterpolateTo(bestTriangle, fromUv, bestBarycentric);

        return true;
      }

      return false;
    }

    /// <summary>
    /// The same barycentric weights carry the point to the other corner set: to local corners when
    /// mapping from UV, and to UV corners otherwise.
    /// </summary>
    private static Vector2 InterpolateTo(ArtboardProjectionData.Triangle t, bool fromUv, Vector3 bary)
    {
      return fromUv ? Interpolate(t.local0, t.local1, t.local2, bary) : Interpolate(t.uv0, t.uv1, t.uv2, bary);
    }

    public bool OverlapsVisualTriangleUvBounds(CachedTriangle triangle, Rect uvRect)
    {
      return triangle != null && RectOverlapsInclusive(triangle.uvBounds, uvRect);
    }

    private static Rect BuildLogicalViewBounds(ArtboardSize artboardSize)
    {
      Vector2 fullSize  = artboardSize.FullImageResolution;
      Vector2 viewableMin = artboardSize.ViewableArea.min;
      Vector2 viewableMax = artboardSize.ViewableArea.max;
      Vector2 half      = fullSize * 0.5f;

      Vector2 min = viewableMin - half;
      Vector2 max = viewableMax - half;

      return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
    }

    private static Rect BuildLogicalViewBounds(ArtboardSize artboardSize, Rect uvRect)
    {
      Vector2 fullSize = artboardSize.FullImageResolution;
      Vector2 min = Vector2.Scale(uvRect.min, fullSize) - (fullSize * 0.5f);
      Vector2 max = Vector2.Scale(uvRect.max, fullSize) - (fullSize * 0.5f);

      return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
    }

    private static Rect BuildViewableUvRect(ArtboardSize artboardSize)
    {
      Vector2 fullSize = artboardSize.FullImageResolution;
      if (fullSize.x <= 0.001f || fullSize.y <= 0.001f) return new Rect(0f, 0f, 1f, 1f);

      Vector2 min = new Vector2(artboardSize.ViewableArea.xMin / fullSize.x,
                                artboardSize.ViewableArea.yMin / fullSize.y);

      Vector2 max = new Vector2(artboardSize.ViewableArea.xMax / fullSize.x,
                                artboardSize.ViewableArea.yMax / fullSize.y);

      return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
    }

    private Rect BuildRawDisplayBounds(Rect uvRect)
    {
      Vector2 bl = ProjectUvToRawLocal(new Vector2(uvRect.xMin, uvRect.yMin), true);
      Vector2 br = ProjectUvToRawLocal(new Vector2(uvRect.xMax, uvRect.yMin), true);
      Vector2 tr = ProjectUvToRawLocal(new Vector2(uvRect.xMax, uvRect.yMax), true);
      Vector2 tl = ProjectUvToRawLocal(new Vector2(uvRect.xMin, uvRect.yMax), true);

      float minX = Mathf.Min(Mathf.Min(bl.x, br.x), Mathf.Min(tr.x, tl.x));
      float maxX = Mathf.Max(Mathf.Max(bl.x, br.x), Mathf.Max(tr.x, tl.x));
      float minY = Mathf.Min(Mathf.Min(bl.y, br.y), Mathf.Min(tr.y, tl.y));
      float maxY = Mathf.Max(Mathf.Max(bl.y, br.y), Mathf.Max(tr.y, tl.y));

      return Rect.MinMaxRect(minX, minY, maxX, maxY);
    }

    /// <summary>
    /// Example for localArea: local corners (0,0), (2,0) and (0,3) give a cross product of 6, so
    /// the area is 3. The winding direction does not matter because the absolute value is taken.
    /// </summary>
    private static CachedTriangle[] BuildVisualTriangles(ArtboardProjectionData.Triangle[] source)
    {
      if (source == null || source.Length == 0) return new CachedTriangle[0];

      var result = new CachedTriangle[source.Length];

      for (int i = 0; i < source.Length; i++)
      {
        ArtboardProjectionData.Triangle triangle = source[i];
        result[i] = new CachedTriangle
                    {
                      triangle = triangle,
                      uvBounds = BuildTriangleUvBounds(triangle),
                      localArea = Mathf.Abs(Cross(triangle.local1 - triangle.local0, triangle.local2 - triangle.local0)) * 0.5f
                    };
      }

      return result;
    }

    /// <summary>
    /// An edge used by exactly one triangle lies on the outer outline; edges shared by two
    /// triangles are interior and dropped. Edge keys are quantized in local units, so corners that
    /// differ by less than about 0.00001 merge. The output order follows the dictionary, not a
    /// connected walk around the outline.
    /// </summary>
    private BoundarySegment[] BuildBoundarySegments(CachedTriangle[] cached)
    {
      if (cached == null || cached.Length == 0) return new BoundarySegment[0];

      var edges = new Dictionary<string, BoundaryEdge>();

      for (int i = 0; i < cached.Length; i++)
      {
        ArtboardProjectionData.Triangle t = cached[i].triangle;
        AddBoundaryEdge(edges, t.local0, t.local1);
        AddBoundaryEdge(edges, t.local1, t.local2);
        AddBoundaryEdge(edges, t.local2, t.local0);
      }

      var result = new List<BoundarySegment>();

      foreach (BoundaryEdge edge in edges.Values)
      {
        if (edge.count != 1) continue;

        result.Add(new BoundarySegment(RawLocalToDisplayLocal(edge.a), RawLocalToDisplayLocal(edge.b)));
      }

      return result.ToArray();
    }

    /// <summary>
    /// Same outer-edge test as BuildBoundarySegments, applied to UV corners; the segments stay in
    /// UV space.
    /// </summary>
    private static BoundarySegment[] BuildUvBoundarySegments(CachedTriangle[] cached)
    {
      if (cached == null || cached.Length == 0) return new BoundarySegment[0];

      var edges = new Dictionary<string, BoundaryEdge>();

      for (int i = 0; i < cached.Length; i++)
      {
        ArtboardProjectionData.Triangle t = cached[i].triangle;
        AddBoundaryEdge(edges, t.uv0, t.uv1);
        AddBoundaryEdge(edges, t.uv1, t.uv2);
        AddBoundaryEdge(edges, t.uv2, t.uv0);
      }

      var result = new List<BoundarySegment>();

      foreach (BoundaryEdge edge in edges.Values)
      {
        if (edge.count != 1) continue;

        result.Add(new BoundarySegment(edge.a, edge.b));
      }

      return result.ToArray();
    }

    /// <summary>
    /// A hull needs at least three non-collinear points. Otherwise the raw boundary segments are
    /// returned unchanged.
    /// </summary>
    private static BoundarySegment[] BuildGuideUvBoundarySegments(BoundarySegment[] segments)
    {
      if (segments == null || segments.Length == 0) return new BoundarySegment[0];

      BoundarySegment[] convexHullSegments = BuildConvexHullBoundarySegments(segments);

      return convexHullSegments.Length >= 3 ? convexHullSegments : segments;
    }

    private static BoundarySegment[] BuildConvexHullBoundarySegments(BoundarySegment[] segments)
    {
      // Endpoints are made unique by their quantized key, so shared corners of adjacent segments
      // count once.
      var uniquePoints = new Dictionary<string, Vector2>();

      for (int i = 0; i < segments.Length; i++)
      {
        AddUniqueBoundaryPoint(uniquePoints, segments[i].a);
        AddUniqueBoundaryPoint(uniquePoints, segments[i].b);
      }

      if (uniquePoints.Count < 3) return new BoundarySegment[0];

      var points = new List<Vector2>(uniquePoints.Values);

      // The hull builder depends on this order: x ascending, then y.
      points.Sort(CompareBoundaryPoints);

      List<Vector2> hull = BuildConvexHull(points);

      if (hull.Count < 3) return new BoundarySegment[0];

      var convexSegments = new BoundarySegment[hull.Count];

      for (int i = 0; i < hull.Count; i++)
      {
        convexSegments[i] = new BoundarySegment(hull[i], hull[(i + 1) % hull.Count]);
      }

      return convexSegments;
    }

    private static void AddUniqueBoundaryPoint(Dictionary<string, Vector2> uniquePoints, Vector2 point)
    {
      string key = BuildBoundaryPointKey(point);

      if (!uniquePoints.ContainsKey(key))
      {
        uniquePoints[key] = point;
      }
    }

    /// <summary>
    /// Lexicographic order, x first and y second; it returns 0 only when both coordinates are
    /// equal.
    /// </summary>
    private static int CompareBoundaryPoints(Vector2 a, Vector2 b)
    {
      if (a.x < b.x) return -1;
      if (a.x > b.x) return 1;
      if (a.y < b.y) return -1;
      if (a.y > b.y) return 1;

      return 0;
    }

    /// <summary>
    /// Monotone-chain hull. The lower chain is built left to right and the upper chain right to
    /// left. The last point of each chain is the first point of the other, so both are dropped
    /// before joining to avoid duplicates. The result runs counter-clockwise.
    /// </summary>
    private static List<Vector2> BuildConvexHull(List<Vector2> sortedPoints)
    {
      var lower = new List<Vector2>();

      for (int i = 0; i < sortedPoints.Count; i++)
      {
        AddConvexHullPoint(lower, sortedPoints[i]);
      }

      var upper = new List<Vector2>();

      for (int i = sortedPoints.Count - 1; i >= 0; i--)
      {
        AddConvexHullPoint(upper, sortedPoints[i]);
      }

      lower.RemoveAt(lower.Count - 1);
      upper.RemoveAt(upper.Count - 1);

      lower.AddRange(upper);

      return lower;
    }

    /// <summary>
    /// Points are popped until the last two hull points and the new point make a strict left turn.
    /// The 0.0000001 threshold also removes collinear points, so straight edges keep only their
    /// endpoints.
    /// </summary>
    private static void AddConvexHullPoint(List<Vector2> hull, Vector2 point)
    {
      while (hull.Count >= 2)
      {
        Vector2 a = hull[hull.Count - 2];
        Vector2 b = hull[hull.Count - 1];

        if (Cross(b - a, point - b) > 0.0000001f) break;

        hull.RemoveAt(hull.Count - 1);
      }

      hull.Add(point);
    }

    /// <summary>
    /// The key is the same for (a, b) and (b, a), so an edge is counted once per triangle whichever
    /// way each triangle winds it. The first orientation seen is the one stored.
    /// </summary>
    private static void AddBoundaryEdge(Dictionary<string, BoundaryEdge> edges, Vector2 a, Vector2 b)
    {
      string key = BuildBoundaryEdgeKey(a, b);

      if (edges.TryGetValue(key, out BoundaryEdge edge))
      {
        edge.count++;
        return;
      }

      edges[key] = new BoundaryEdge
                   {
                     a = a,
                     b = b,
                     count = 1
                   };
    }

    /// <summary>
    /// The interaction mesh is the UV island with the largest total local area. Ties keep the
    /// earlier island because only a strictly larger area replaces it. islands[0] always exists
    /// here because the array is non-empty.
    /// </summary>
    private static ArtboardProjectionData.Triangle[] BuildInteractionTriangles(CachedTriangle[] cached)
    {
      if (cached == null || cached.Length == 0) return new ArtboardProjectionData.Triangle[0];

      List<List<CachedTriangle>> islands = BuildUvIslands(cached);
      List<CachedTriangle> largestIsland = islands[0];
      float largestArea = SumLocalArea(largestIsland);

      for (int i = 1; i < islands.Count; i++)
      {
        float area = SumLocalArea(islands[i]);
        if (area <= largestArea) continue;

        largestArea = area;
        largestIsland = islands[i];
      }

      var result = new ArtboardProjectionData.Triangle[largestIsland.Count];

      for (int i = 0; i < largestIsland.Count; i++)
      {
        result[i] = largestIsland[i].triangle;
      }

      return result;
    }

    /// <summary>
    /// Breadth-first flood over triangles that share a UV edge. Each dequeued triangle scans every
    /// other triangle, so the cost grows with the square of the count. A triangle with no
    /// neighbours forms its own island.
    /// </summary>
    private static List<List<CachedTriangle>> BuildUvIslands(CachedTriangle[] cached)
    {
      var visited = new bool[cached.Length];
      var islands = new List<List<CachedTriangle>>();

      for (int start = 0; start < cached.Length; start++)
      {
        if (visited[start]) continue;

        var island = new List<CachedTriangle>();
        var queue = new Queue<int>();
        queue.Enqueue(start);
        visited[start] = true;

        while (queue.Count > 0)
        {
          int current = queue.Dequeue();
          island.Add(cached[current]);

          for (int i = 0; i < cached.Length; i++)
          {
            if (visited[i]) continue;
            if (!ShareUvEdge(cached[current].triangle, cached[i].triangle)) continue;

            visited[i] = true;
            queue.Enqueue(i);
          }
        }

        islands.Add(island);
      }

      return islands;
    }

    private static float SumLocalArea(List<CachedTriangle> triangles)
    {
      float area = 0f;

      for (int i = 0; i < triangles.Count; i++)
      {
        area += triangles[i].localArea;
      }

      return area;
    }

    /// <summary>
    /// Axis-aligned UV bounds of one triangle's three UV corners.
    /// </summary>
    private static Rect BuildTriangleUvBounds(ArtboardProjectionData.Triangle triangle)
    {
      float minX = Mathf.Min(Mathf.Min(triangle.uv0.x, triangle.uv1.x), triangle.uv2.x);
      float maxX = Mathf.Max(Mathf.Max(triangle.uv0.x, triangle.uv1.x), triangle.uv2.x);
      float minY = Mathf.Min(Mathf.Min(triangle.uv0.y, triangle.uv1.y), triangle.uv2.y);
      float maxY = Mathf.Max(Mathf.Max(triangle.uv0.y, triangle.uv1.y), triangle.uv2.y);

      return Rect.MinMaxRect(minX, minY, maxX, maxY);
    }

    /// <summary>
    /// An empty list falls back to the unit UV square.
    /// </summary>
    private static Rect BuildUvRect(ArtboardProjectionData.Triangle[] triangles)
    {
      if (triangles == null || triangles.Length == 0) return new Rect(0f, 0f, 1f, 1f);

      float minX = float.MaxValue;
      float minY = float.MaxValue;
      float maxX = float.MinValue;
      float maxY = float.MinValue;

      for (int i = 0; i < triangles.Length; i++)
      {
        Rect rect = BuildTriangleUvBounds(triangles[i]);
        minX = Mathf.Min(minX, rect.xMin);
        minY = Mathf.Min(minY, rect.yMin);
        maxX = Mathf.Max(maxX, rect.xMax);
        maxY = Mathf.Max(maxY, rect.yMax);
      }

      return Rect.MinMaxRect(minX, minY, maxX, maxY);
    }

    /// <summary>
    /// An empty list falls back to a unit square centred on the origin.
    /// </summary>
    private static Rect BuildLocalBounds(ArtboardProjectionData.Triangle[] triangles)
    {
      if (triangles == null || triangles.Length == 0)
        return new Rect(-0.5f, -0.5f, 1f, 1f);

      float minX = float.MaxValue;
      float minY = float.MaxValue;
      float maxX = float.MinValue;
      float maxY = float.MinValue;

      for (int i = 0; i < triangles.Length; i++)
      {
        ArtboardProjectionData.Triangle triangle = triangles[i];
        minX = Mathf.Min(minX, Mathf.Min(Mathf.Min(triangle.local0.x, triangle.local1.x), triangle.local2.x));
        minY = Mathf.Min(minY, Mathf.Min(Mathf.Min(triangle.local0.y, triangle.local1.y), triangle.local2.y));
        maxX = Mathf.Max(maxX, Mathf.Max(Mathf.Max(triangle.local0.x, triangle.local1.x), triangle.local2.x));
        maxY = Mathf.Max(maxY, Mathf.Max(Mathf.Max(triangle.local0.y, triangle.local1.y), triangle.local2.y));
      }

      return Rect.MinMaxRect(minX, minY, maxX, maxY);
    }

    private static bool IsUsableRect(Rect rect)
    {
      return rect.width > 0.00001f && rect.height > 0.00001f;
    }

    /// <summary>
    /// Corners are rotated about the rect's own centre, so the result is centred on the origin.
    /// Example: Rect(10,10,100,50) turned 90 degrees has corners at ±50, ±25 around (60,35) and
    /// gives Rect(-25,-50,50,100).
    /// </summary>
    private static Rect BuildRotatedBounds(Rect bounds, float degrees)
    {
      Vector2 center = bounds.center;
      Vector2 p0 = Rotate(new Vector2(bounds.xMin, bounds.yMin) - center, degrees);
      Vector2 p1 = Rotate(new Vector2(bounds.xMax, bounds.yMin) - center, degrees);
      Vector2 p2 = Rotate(new Vector2(bounds.xMax, bounds.yMax) - center, degrees);
      Vector2 p3 = Rotate(new Vector2(bounds.xMin, bounds.yMax) - center, degrees);

      float minX = Mathf.Min(Mathf.Min(p0.x, p1.x), Mathf.Min(p2.x, p3.x));
      float maxX = Mathf.Max(Mathf.Max(p0.x, p1.x), Mathf.Max(p2.x, p3.x));
      float minY = Mathf.Min(Mathf.Min(p0.y, p1.y), Mathf.Min(p2.y, p3.y));
      float maxY = Mathf.Max(Mathf.Max(p0.y, p1.y), Mathf.Max(p2.y, p3.y));

      return Rect.MinMaxRect(minX, minY, maxX, maxY);
    }

    private static bool ShouldUseArtboardViewableArea(ArtboardProjectionData.Entry entry)
    {
      if (entry.useArtboardViewableArea) return true;

      return ShouldUseArtboardViewableArea(entry.uvRect);
    }

    private static bool ShouldUseArtboardViewableArea(Rect uvRect)
    {
      return uvRect.xMin > 0.01f ||
             uvRect.yMin > 0.01f ||
             uvRect.xMax < 0.99f ||
             uvRect.yMax < 0.99f;
    }

    /// <summary>
    /// Counter-clockwise rotation in degrees. Angles below 0.0001 return the input unchanged.
    /// </summary>
    private static Vector2 Rotate(Vector2 value, float degrees)
    {
      if (Mathf.Abs(degrees) < 0.0001f) return value;

      float radians = degrees * Mathf.Deg2Rad;
      float sin = Mathf.Sin(radians);
      float cos = Mathf.Cos(radians);

      return new Vector2(
        value.x * cos - value.y * sin,
        value.x * sin + value.y * cos);
    }

    /// <summary>
    /// Not clamped, so values outside the range give factors below 0 or above 1. Example: min 10,
    /// max 20, value 25 gives 1.5. A near-zero range returns the midpoint, 0.5.
    /// </summary>
    private static float SafeUnclampedInverseLerp(float min, float max, float value)
    {
      float range = max - min;

      if (Mathf.Abs(range) < 0.0001f) return 0.5f;

      return (value - min) / range;
    }

    /// <summary>
    /// Solves Bilinear(u, v) = point with Newton steps. The start guess is the point's position
    /// inside the corners' axis-aligned box. Each step solves the 2x2 Jacobian system by Cramer's
    /// rule, and the loop stops early once the squared residual drops below 0.000001. It returns
    /// false if the Jacobian becomes singular or the factors become NaN or infinite; after eight
    /// steps it returns the current factor.
    /// </summary>
    private static bool TryInvertBilinear(Vector2 point, Vector2 bottomLeft, Vector2 bottomRight, Vector2 topRight, Vector2 topLeft, out Vector2 factor)
    {
      factor = new Vector2(
        SafeUnclampedInverseLerp(
          Mathf.Min(Mathf.Min(bottomLeft.x, bottomRight.x), Mathf.Min(topRight.x, topLeft.x)),
          Mathf.Max(Mathf.Max(bottomLeft.x, bottomRight.x), Mathf.Max(topRight.x, topLeft.x)),
          point.x),
        SafeUnclampedInverseLerp(
          Mathf.Min(Mathf.Min(bottomLeft.y, bottomRight.y), Mathf.Min(topRight.y, topLeft.y)),
          Mathf.Max(Mathf.Max(bottomLeft.y, bottomRight.y), Mathf.Max(topRight.y, topLeft.y)),
          point.y));

      for (int iteration = 0; iteration < 8; iteration++)
      {
        Vector2 current = Bilinear(bottomLeft, bottomRight, topRight, topLeft, factor.x, factor.y) - point;

        if (current.sqrMagnitude < 0.000001f) return true;

        // Partial derivatives of the bilinear patch: dXdU blends the bottom and top edge vectors
        // by v, and dXdV blends the left and right edge vectors by u.
        Vector2 dXdU = Vector2.LerpUnclamped(bottomRight - bottomLeft, topRight - topLeft, factor.y);
        Vector2 dXdV = Vector2.LerpUnclamped(topLeft - bottomLeft, topRight - bottomRight, factor.x);
        float det = dXdU.x * dXdV.y - dXdU.y * dXdV.x;

        if (Mathf.Abs(det) < 0.0000001f) return false;

        float du = (current.x * dXdV.y - current.y * dXdV.x) / det;
        float dv = (dXdU.x * current.y - dXdU.y * current.x) / det;

        factor.x -= du;
        factor.y -= dv;

        if (float.IsNaN(factor.x) || float.IsNaN(factor.y) || float.IsInfinity(factor.x) || float.IsInfinity(factor.y))
          return false;
      }

      return true;
    }

    /// <summary>
    /// u runs along the bottom and top edges, and v blends from the bottom point to the top point.
    /// (0,0) gives bottomLeft and (1,1) gives topRight.
    /// </summary>
    private static Vector2 Bilinear(Vector2 bottomLeft, Vector2 bottomRight, Vector2 topRight, Vector2 topLeft, float u, float v)
    {
      Vector2 bottom = Vector2.LerpUnclamped(bottomLeft, bottomRight, u);
      Vector2 top = Vector2.LerpUnclamped(topLeft, topRight, u);

      return Vector2.LerpUnclamped(bottom, top, v);
    }

    /// <summary>
    /// Edges count as inside, with an extra 0.0001 margin on every side.
    /// </summary>
    private static bool ContainsInclusive(Rect rect, Vector2 point)
    {
      return point.x >= rect.xMin - 0.0001f && point.x <= rect.xMax + 0.0001f &&
             point.y >= rect.yMin - 0.0001f && point.y <= rect.yMax + 0.0001f;
    }

    /// <summary>
    /// Touching rects count as overlapping, with the same 0.0001 margin.
    /// </summary>
    private static bool RectOverlapsInclusive(Rect a, Rect b)
    {
      return a.xMin <= b.xMax + 0.0001f && a.xMax >= b.xMin - 0.0001f &&
             a.yMin <= b.yMax + 0.0001f && a.yMax >= b.yMin - 0.0001f;
    }

    /// <summary>
    /// Two triangles are UV neighbours when at least two of a's UV corners match some corner of b
    /// within UvApproximately.
    /// </summary>
    private static bool ShareUvEdge(ArtboardProjectionData.Triangle a, ArtboardProjectionData.Triangle b)
    {
      int sharedVertexCount = 0;

      if (UvApproximately(a.uv0, b.uv0) || UvApproximately(a.uv0, b.uv1) || UvApproximately(a.uv0, b.uv2))
        sharedVertexCount++;

      if (UvApproximately(a.uv1, b.uv0) || UvApproximately(a.uv1, b.uv1) || UvApproximately(a.uv1, b.uv2))
        sharedVertexCount++;

      if (UvApproximately(a.uv2, b.uv0) || UvApproximately(a.uv2, b.uv1) || UvApproximately(a.uv2, b.uv2))
        sharedVertexCount++;

      return sharedVertexCount >= 2;
    }

    /// <summary>
    /// Endpoint keys are put in ordinal order before joining, so both directions of an edge give
    /// one key.
    /// </summary>
    private static string BuildBoundaryEdgeKey(Vector2 a, Vector2 b)
    {
      string ka = BuildBoundaryPointKey(a);
      string kb = BuildBoundaryPointKey(b);

      return string.CompareOrdinal(ka, kb) <= 0 ? ka + "|" + kb : kb + "|" + ka;
    }

    /// <summary>
    /// Coordinates are scaled by 100000 and rounded. Example: (0.123456, 0.5) becomes
    /// "12346:50000".
    /// </summary>
    private static string BuildBoundaryPointKey(Vector2 point)
    {
      return string.Format("{0}:{1}", Mathf.RoundToInt(point.x * 100000f), Mathf.RoundToInt(point.y * 100000f));
    }

    /// <summary>
    /// Corners match when they lie within 0.0001 of each other (squared distance at most
    /// 0.00000001).
    /// </summary>
    private static bool UvApproximately(Vector2 a, Vector2 b)
    {
      return (a - b).sqrMagnitude <= 0.00000001f;
    }

    /// <summary>
    /// Solves point = a + v(b - a) + w(c - a) with dot products; u is the weight of a. Example:
    /// a(0,0), b(1,0), c(0,1) and point (0.25,0.5) give denom 1, v = 0.25, w = 0.5 and u = 0.25. A
    /// near-zero denom means a collinear or zero-size triangle, so the method fails.
    /// </summary>
    private static bool TryGetBarycentric(
      Vector2 point,
      Vector2 a,
      Vector2 b,
      Vector2 c,
      out Vector3 barycentric)
    {
      Vector2 v0 = b - a;
      Vector2 v1 = c - a;
      Vector2 v2 = point - a;

      float dot00 = Vector2.Dot(v0, v0);
      float dot01 = Vector2.Dot(v0, v1);
      float dot11 = Vector2.Dot(v1, v1);
      float dot20 = Vector2.Dot(v2, v0);
      float dot21 = Vector2.Dot(v2, v1);

      float denom = dot00 * dot11 - dot01 * dot01;
      if (Mathf.Abs(denom) < 0.0000001f)
      {
        barycentric = default;

        return false;
      }

      float v = (dot11 * dot20 - dot01 * dot21) / denom;
      float w = (dot00 * dot21 - dot01 * dot20) / denom;
      float u = 1f - v - w;

      barycentric = new Vector3(u, v, w);

      return true;
    }

    /// <summary>
    /// Inside when every weight lies in [0,1] with a 0.0001 margin, so points on the edges count as
    /// inside.
    /// </summary>
    private static bool IsInsideBarycentric(Vector3 barycentric)
    {
      return barycentric.x >= -0.0001f &&
             barycentric.y >= -0.0001f &&
             barycentric.z >= -0.0001f &&
             barycentric.x <= 1.0001f &&
             barycentric.y <= 1.0001f &&
             barycentric.z <= 1.0001f;
    }

    private static Vector2 Interpolate(Vector2 a, Vector2 b, Vector2 c, Vector3 barycentric)
    {
      return a * barycentric.x + b * barycentric.y + c * barycentric.z;
    }

    /// <summary>
    /// Z component of the 2D cross product: positive when b turns counter-clockwise from a, and
    /// equal to twice the signed triangle area.
    /// </summary>
    private static float Cross(Vector2 a, Vector2 b)
    {
      return a.x * b.y - a.y * b.x;
    }
  }
}
