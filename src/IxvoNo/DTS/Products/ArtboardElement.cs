/*
 * Describes one textured element on an artboard: texture id, rotation, position, size, and a layer
 * with an order inside it. Elements sort by the layer's number first, then by orderInLayer.
 * ArtboardElementsPack groups a list of elements with a renderer name and a material index.
 */
using System;
using IxvoNo.Common.Serialization;

using UnityEngine;
using System.Collections.Generic;

namespace IxvoNo.DTS.Products
{
    [Serializable]
    public struct ArtboardElement : IComparable<ArtboardElement>
    {
        /// <summary>
        /// Aliases share the values of the main names. The numbers decide sort order: Top (3) sorts
        /// before TopLocked (10), FrontOverlay (20) and Ignore (30).
        /// </summary>
        [Serializable]
        public enum Layer : byte
        {
            BottomLocked = 0,
            Bottom,
            Middle,
            Top,
            TopLocked = 10,
            FrontOverlay = 20,
            Ignore = 30,

            // the legacy image editor's and screenshot editor's spellings
            Underground = BottomLocked,
            predefined = BottomLocked,
            Background = Bottom,
            Normal = Middle,
            DrawWorkboard = Middle,
            Foreground = Top,
            Ceiling = TopLocked,
            ScreenshotTeamLogo = FrontOverlay
        }

        [SerializeField]
        public GuidSerializable textureId;

        [SerializeField]
        public float rotation;
        [SerializeField]
        public Vector2 position;
        [SerializeField]
        public Vector2 size;

        [SerializeField]
        public Layer layer;
        [SerializeField]
        public int orderInLayer;

        /// <summary>
        /// A new element sits at the origin, unrotated, in the Middle layer with order 0.
        /// </summary>
        public ArtboardElement(GuidSerializable textureId, Vector2 size)
        {
            this.textureId = textureId;

            this.rotation = 0;
            this.position = Vector2.zero;
            this.size = size;

            this.layer = Layer.Middle;
            this.orderInLayer = 0;
        }

        /// <summary>
        /// Example: an element in Bottom with order 5 sorts before one in Middle with order 0,
        /// since 1 &lt; 2. Elements in the same layer fall back to orderInLayer.
        /// </summary>
        public int CompareTo(ArtboardElement other)
        {
            if (this.layer != other.layer)
            {
                return this.layer.CompareTo(other.layer);
            }

            return this.orderInLayer.CompareTo(other.orderInLayer);
        }
    }
    public class ArtboardElementsPack
    {
        public string rendererName;
        public int materialIndex;

        public List<ArtboardElement> elements;
    }
}
