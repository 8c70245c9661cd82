// Matches each active registered draggable with the active drop zone its rect overlaps most that accepts it: sets the
// intention on both while it stays there, resets it when it leaves, and on drop has the zone accept and the draggable
// process it. Driven once a frame by its owner (the windows manager) through Update.
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.Common.DragAndDropManager
{
    /// <summary>
    /// hovers holds each draggable's current zone and intention: an entry is written when both
    /// sides get the intention, and removed in Leave, which resets them.
    /// </summary>
    public class DragAndDropManager<T> : IDragAndDropManager<T>
    {
        private struct Hover
        {
            public IDropZone<T> zone;
            public T intention;
        }

        private readonly List<IDraggable<T>> draggables = new List<IDraggable<T>>();
        private readonly List<IDropZone<T>> dropZones = new List<IDropZone<T>>();
        private readonly Dictionary<IDraggable<T>, Hover> hovers = new Dictionary<IDraggable<T>, Hover>();

        public void Register(IDraggable<T> draggable)
        {
            // Null and repeated registrations are ignored, so each draggable's drop handler is
            // attached once.
            if (draggable == null || draggables.Contains(draggable))
                return;

            draggables.Add(draggable);
            // A drop is handled the moment it is raised, not on the next Update.
            draggable.OnDrop += () => ProcessDrop(draggable);
        }

        public void Register(IDropZone<T> dropZone)
        {
            if (dropZone == null || dropZones.Contains(dropZone))
                return;

            dropZones.Add(dropZone);
        }

        public void Update()
        {
            // Destroyed zones go first so no search below picks one; a stale hover on one is
            // cleared by Leave.
            dropZones.RemoveAll(IsDestroyed);
            // Iterates a copy because destroyed draggables are removed inside the loop.
            foreach (var draggable in draggables.ToArray())
            {
                if (IsDestroyed(draggable))
                {
                    draggables.Remove(draggable);
                    hovers.Remove(draggable);
                    continue;
                }

                Refresh(draggable);
            }
        }

        private void Refresh(IDraggable<T> draggable)
        {
            // The non-short-circuit & always runs the search, leaving hover assigned; an inactive
            // draggable still gets found false and loses its hover.
            bool found = draggable.IsActive.Value & TryFindZone(draggable, out var hover);
            bool had = hovers.TryGetValue(draggable, out var current);

            // Same zone and intention as last frame: nothing is sent again.
            if (had && found && current.zone == hover.zone && EqualityComparer<T>.Default.Equals(current.intention, hover.intention))
                return;

            // The old match is reset before the new one is set, so a move between zones or
            // intentions never leaves two zones marked.
            if (had)
                Leave(draggable, current);

            if (found)
            {
                hovers[draggable] = hover;
                hover.zone.SetIntention(hover.intention);
                draggable.SetIntention(hover.intention);
            }
        }

        private void ProcessDrop(IDraggable<T> draggable)
        {
            if (IsDestroyed(draggable))
                return;

            // dropped over the zone it was last seen over (the pointer's release may already have moved it back)
            if (!hovers.ContainsKey(draggable))
                Refresh(draggable);
            // Released over no accepting zone: the drop does nothing.
            if (!hovers.TryGetValue(draggable, out var hover))
                return;

            // If Accept throws, Process is skipped; either way finally resets both intentions and
            // drops the hover.
            try
            {
                hover.zone.Accept(hover.intention, draggable);
                draggable.Process(hover.intention);
            }
            finally
            {
                Leave(draggable, hover);
            }
        }

        private void Leave(IDraggable<T> draggable, Hover hover)
        {
            hovers.Remove(draggable);
            // The zone may have been destroyed since the hover was recorded.
            if (!IsDestroyed(hover.zone))
                hover.zone.ResetIntention();
            draggable.ResetIntention();
        }

        private bool TryFindZone(IDraggable<T> draggable, out Hover hover)
        {
            hover = default;
            // Starting at zero means a zone must overlap by a positive area; on equal areas the
            // earlier registered zone wins.
            float bestArea = 0f;
            if (!TryGetWorldRect(draggable.RectTransform, out var draggableRect))
                return false;

            foreach (var zone in dropZones)
            {
                // Skips an object registered as both draggable and zone, so it never drops onto
                // itself.
                if (ReferenceEquals(zone, draggable) || IsDestroyed(zone) || !zone.IsActive.Value)
                    continue;
                if (!TryGetWorldRect(zone.RectTransform, out var zoneRect))
                    continue;

                float area = OverlapArea(draggableRect, zoneRect);
                // Accepts is asked only of zones that beat the best overlap so far.
                if (area <= bestArea || !zone.Accepts(draggable, out var intention))
                    continue;

                bestArea = area;
                hover = new Hover { zone = zone, intention = intention };
            }

            return hover.zone != null;
        }

        /// <summary>The rect's axis-aligned span in world space, from its four transformed corners.</summary>
        private static bool TryGetWorldRect(RectTransform rectTransform, out Rect worldRect)
        {
            worldRect = default;
            if (rectTransform == null)
                return false;

            Rect local = rectTransform.rect;
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                // Corners in order: 0 bottom-left, 1 bottom-right, 2 top-right, 3 top-left of the
                // local rect.
                Vector3 corner = rectTransform.TransformPoint(new Vector3(
                    i == 1 || i == 2 ? local.x + local.width : local.x,
                    i >= 2 ? local.y + local.height : local.y));
                xMin = Mathf.Min(xMin, corner.x);
                yMin = Mathf.Min(yMin, corner.y);
                xMax = Mathf.Max(xMax, corner.x);
                yMax = Mathf.Max(yMax, corner.y);
            }

            worldRect = Rect.MinMaxRect(xMin, yMin, xMax, yMax);
            return true;
        }

        private static float OverlapArea(Rect a, Rect b)
        {
            // Rects (0,0,10,10) and (5,5,10,10) overlap 5 by 5, area 25; rects sharing only an
            // edge give 0.
            float width = Mathf.Min(a.x + a.width, b.x + b.width) - Mathf.Max(a.x, b.x);
            float height = Mathf.Min(a.y + a.height, b.y + b.height) - Mathf.Max(a.y, b.y);
            return width > 0f && height > 0f ? width * height : 0f;
        }

        /// <summary>
        /// Unity's == reports destroyed objects as null; other registrants never count as
        /// destroyed.
        /// </summary>
        private static bool IsDestroyed(object registered) => registered is Object unityObject && unityObject == null;
    }
}
