// Which parts of a document revision differ from another one (a saved revision or an earlier undo state).
using System;
using System.Linq;

namespace IxvoNo.DTS.Products
{
    /// <summary>
    /// A delta can name several parts at once; None and NoChanges are the same 0.
    /// </summary>
    [Flags]
    public enum RevisionDelta
    {
        None = 0,
        NoChanges = None,
        Info = 1,
        Dimensions = 2,
        Floor = 4,
        Environment = 8,
        MeasurementUnit = 16,
        Products = 32
    }

    public partial class RevisionData
    {
        /// <summary>What this (current) state changes against the given saved revision.</summary>
        public RevisionDelta ChangesToSave(DocumentRevisionInfo savedRevision) => HasChangesToSave(savedRevision.data, this);

        /// <summary>What the current state changes against the saved one; the save stamps (time, preview, parent) are not changes.</summary>
        public static RevisionDelta HasChangesToSave(RevisionData saved, RevisionData current)
        {
            // With one side null, every part counts as changed; with both null, nothing does. A
            // saved revision whose data is null therefore gives every flag.
            if (saved == null || current == null) return saved == current ? RevisionDelta.None : RevisionDelta.Info | RevisionDelta.Dimensions | RevisionDelta.Floor | RevisionDelta.Environment | RevisionDelta.MeasurementUnit | RevisionDelta.Products;

            var delta = RevisionDelta.None;
            // String != is ordinal, so a change of case alone counts as a change.
            if (saved.name != current.name || saved.description != current.description) delta |= RevisionDelta.Info;
            if (!Same(saved.dimensions, current.dimensions)) delta |= RevisionDelta.Dimensions;
            if (saved.floorEnabled != current.floorEnabled || saved.floorMaterial != current.floorMaterial || saved.floorArtboardInfo != current.floorArtboardInfo) delta |= RevisionDelta.Floor;
            if (!Same(saved.skyboxBrightness, current.skyboxBrightness)) delta |= RevisionDelta.Environment;
            if (saved.measurementUnitId != current.measurementUnitId) delta |= RevisionDelta.MeasurementUnit;
            if (!SameProducts(saved.products, current.products)) delta |= RevisionDelta.Products;
            return delta;
        }

        private static bool SameProducts(ProductData[] a, ProductData[] b)
        {
            // A null array and an empty one count as the same. Products are matched by position,
            // so the same products in another order count as a change.
            if ((a?.Length ?? 0) != (b?.Length ?? 0)) return false;
            for (int i = 0; i < (a?.Length ?? 0); i++)
            {
                // A null slot matches only a null slot.
                if (a[i] == null || b[i] == null) { if (a[i] != b[i]) return false; continue; }
                if (a[i].id != b[i].id || a[i].baseProductId != b[i].baseProductId || a[i].groupId != b[i].groupId
                    || !Same(a[i].position, b[i].position) || !Same(a[i].rotation, b[i].rotation) || !SameOptions(a[i].options, b[i].options)) return false;
            }
            return true;
        }

        // A revision holds its numbers as text with three decimals: what that text cannot tell apart is the same.
        private static bool Same(UnityEngine.Vector3 a, UnityEngine.Vector3 b) => Helpers.Serializator.Vector3ToString(a) == Helpers.Serializator.Vector3ToString(b);

        /// <summary>
        /// With three decimals, 0.1231 and 0.1234 both give 0.123 and count as the same.
        /// </summary>
        private static bool Same(float a, float b) => Helpers.Serializator.FloatToString(a) == Helpers.Serializator.FloatToString(b);

        private static bool SameOptions(KeyValuePairs a, KeyValuePairs b)
        {
            if ((a.values?.Count ?? 0) != (b.values?.Count ?? 0)) return false;
            // Counts must match and every key of a must be found in b with an equal value. Null
            // and empty values lists count as the same.
            return a.values == null || a.values.All(pair => b.TryGet(pair.key, out var value) && value == pair.value);
        }
    }
}
