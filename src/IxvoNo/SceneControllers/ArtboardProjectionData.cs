using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    /// <summary>
    /// How a product's artboards lie on its 3D surfaces, kept with the product prefab beside ProductControllerOptionBannerMulti:
    /// one entry per banner index, holding the banner's triangles with their artboard UVs and their positions on the banner's
    /// flat local plane. The artboard editor draws and edits a curved or cut banner through it (ProjectedArtboardCoordinateMapper),
    /// and the banner takes the outline of its artboard frame from the triangles' UVs.
    /// </summary>
    [AddComponentMenu("")]
    public class ArtboardProjectionData : MonoBehaviour
    {
        /// <summary>One triangle of a banner: its corners in artboard UV space (0..1) and on the banner's flat local plane.</summary>
        [Serializable]
        public class Triangle
        {
            /// <summary>
            /// Corners pair up by index: corner n lies at uvn on the artboard and at localn on the
            /// plane.
            /// </summary>
            public Vector2 uv0;
            public Vector2 uv1;
            public Vector2 uv2;
            public Vector2 local0;
            public Vector2 local1;
            public Vector2 local2;
        }

        /// <summary>The projection of one banner.</summary>
        [Serializable]
        public class Entry
        {
            public int bannerIndex;
            public Triangle[] triangles;
            //the part of the artboard (in UV) that the triangles show
            public Rect uvRect;
            //the part of the artboard (in UV) the editor lets the user place elements on; empty - taken from the triangles
            public Rect interactionUvRect;
            //the bounds of all triangles on the local plane
            public Rect localBounds;
            //the bounds of the editable triangles on the local plane; empty - taken from the triangles
            public Rect interactionLocalBounds;
            //the rotation the editor shows the banner with, so that its "up" is up on the screen
            public float editorRotationDegrees;
            public bool useArtboardViewableArea;

            /// <summary>The entry can be projected: it has triangles, none missing or broken, on a local plane of some size.</summary>
            public bool IsValid
            {
                get
                {
                    if (triangles == null || triangles.Length == 0)
                        return false;
                    // A width or height of 0.00001 or less counts as no size.
                    if (!IsFinite(localBounds) || localBounds.width <= 0.00001f || localBounds.height <= 0.00001f)
                        return false;

                    for (int i = 0; i < triangles.Length; i++)
                    {
                        var triangle = triangles[i];
                        if (triangle == null)
                            return false;
                        // A single NaN or infinite corner makes the whole entry invalid.
                        if (!IsFinite(triangle.uv0) || !IsFinite(triangle.uv1) || !IsFinite(triangle.uv2) ||
                            !IsFinite(triangle.local0) || !IsFinite(triangle.local1) || !IsFinite(triangle.local2))
                            return false;
                    }

                    return true;
                }
            }

            /// <summary>
            /// A rect is finite when both its position and its size are.
            /// </summary>
            private static bool IsFinite(Rect rect)
            {
                return IsFinite(rect.position) && IsFinite(rect.size);
            }

            private static bool IsFinite(Vector2 point)
            {
                return !float.IsNaN(point.x) && !float.IsNaN(point.y) &&
                       !float.IsInfinity(point.x) && !float.IsInfinity(point.y);
            }
        }

        /// <summary>
        /// Serialized with the prefab; the lookup copes with a null list and null items.
        /// </summary>
        [SerializeField]
        private List<Entry> entries = new List<Entry>();

        /// <summary>The projection of the banner with the given index, if the product has one.</summary>
        public bool TryGetEntry(int bannerIndex, out Entry entry)
        {
            // entry stays null when nothing matches.
            entry = null;
            if (entries == null)
                return false;

            // Linear search in which the first entry with the index wins; a later entry with the
            // same index is never found.
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i] != null && entries[i].bannerIndex == bannerIndex)
                {
                    entry = entries[i];
                    return true;
                }
            }

            return false;
        }
    }
}
