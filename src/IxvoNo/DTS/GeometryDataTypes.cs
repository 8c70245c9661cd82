/*
 * Describes an artboard as a full image resolution plus a viewable rectangle inside it. Default
 * gives a 1920x1080 image whose viewable area covers all of it, starting at 0,0.
 */
using UnityEngine;

namespace IxvoNo.DTS {
    public struct ArtboardSize {
        public static ArtboardSize Default =>
            new ArtboardSize {
                FullImageResolution = new Vector2Int(1920, 1080),
                ViewableArea = new RectInt(0, 0, 1920, 1080)
            };

        public Vector2Int FullImageResolution;
        public RectInt ViewableArea;

        public override string ToString() {
            return string.Format("ArtboardSize: FullImageResolution={0}, ViewableArea={1}", FullImageResolution, ViewableArea);
        }
    }
}
